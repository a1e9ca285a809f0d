/*
 * Plays startup, running and shutdown sounds, or startup and shutdown animations, as a shared
 * property turns on or off. The property counts as on when its value equals OnValue, or, when
 * OnValue is "*", when it is anything other than "0". PropertyUpdated reacts to each change and
 * sets State. Update then polls either the audio source or the awaited animation state. This moves
 * playback from a one-shot clip to the looping running sound, or disables the source.
 */
using UnityEngine;


public class AudioActiveWhen : MonoBehaviour, ISharedPropertyUser {
	private bool WasActive=false;
    public AudioClip StartupSound;
    public AudioClip ShutdownSound;
    public AudioClip RunningSound;
    public Animation StartupAnim;
    public Animation ShutdownAnim;
    public string PropertyName;
    public string OnValue;
    public AudioSource SoundSource;

    private SharedProperty Prop;
    private AnimationState WaitingState;

    private int State=0;
    // 0 ... nothing
    // 1 ... playing sound
    // 2 ... shutting down

    // 10 ... waiting for startup animation and running sound
    // 11 ... waiting for shutdown animation 



    void Start () {
        // Prop is only assigned here, so PropertyUpdated and Update depend on Start having run.
        Prop = InteractionSystem.Depend(gameObject, this, PropertyName);
        if (SoundSource == null) {
            SoundSource = gameObject.AddComponent<AudioSource>();
        }
        // A property that is already on at start goes straight to the running loop, with no
        // startup sound or animation.
        if ((Prop.Value == OnValue) || ((OnValue == "*") && (Prop.Value != "0"))) {
            WasActive = true;
            SoundSource.loop = true;
            SoundSource.clip = RunningSound;
            if (RunningSound!=null)
                SoundSource.Play();
        } else {
            SoundSource.enabled = false;
        }
    }

    void Update() {
		switch(State) {
		case 1:
            // Once the one-shot startup clip ends, the running clip takes over as a loop.
            if (!SoundSource.isPlaying) {
                SoundSource.loop = true;
                SoundSource.clip = RunningSound;
                SoundSource.Play();
            }
            break;
		case 2:
            if (!SoundSource.isPlaying) {
                SoundSource.enabled = false;
            } 
            break;
		case 10:
            // The state was primed at 0.01 when the animation started, and this waits for its
            // normalizedTime to read exactly 0.
            if (WaitingState.normalizedTime == 0) {
                if (RunningSound!=null) {
                    SoundSource.enabled = true;
                    SoundSource.loop = true;
                    SoundSource.clip = RunningSound;
                    SoundSource.Play();
                    // State leaves 10 only inside this branch, so without a RunningSound it stays
                    // in 10.
                    State = 0;
                }
            }
            break;
		case 11:
            if (WaitingState.normalizedTime == 0) {
                SoundSource.enabled = false;
            }           
            break;
        }
		
    }

    public void PropertyUpdated() {
		if ((Prop.Value==OnValue) || ((OnValue=="*") && (Prop.Value!="0"))) {
			
			// WasActive makes each branch act once per transition, so repeated updates with the
			// same on or off result do nothing.
			if (!WasActive) {
				WasActive = true;
				if (StartupSound!=null) {
					State = 1;
					SoundSource.enabled = true;
					SoundSource.loop = false;
					SoundSource.clip = StartupSound;
					SoundSource.Play();
				} else {
					if (RunningSound!=null) {
						SoundSource.enabled = true;
						SoundSource.loop = true;
						SoundSource.clip = RunningSound;
						SoundSource.Play();
						State = 0;
					}
					// With no startup sound, the running loop starts at once. If a startup
					// animation exists, State 10 restarts the loop when that animation ends.
					if (StartupAnim != null) {
						GetComponent<Animation>().Play(StartupAnim.name);
						State = 10;
						WaitingState = GetComponent<Animation>()[StartupAnim.name];
						WaitingState.normalizedTime = 0.01f;
					}
				}
			}


        } else {
            if (WasActive) {
                WasActive = false;
                // When turning off, a shutdown sound takes precedence, then a shutdown animation,
                // and otherwise the running sound is simply ended.
                if (ShutdownSound!=null) {
                    SoundSource.Stop();
                    SoundSource.clip = ShutdownSound;
                    SoundSource.loop = false;
                    SoundSource.Play();
                    State = 2;
                } else {
                    if (ShutdownAnim!=null) {
                        GetComponent<Animation>().Play(ShutdownAnim.name);
                        WaitingState = GetComponent<Animation>()[ShutdownAnim.name];
                        WaitingState.normalizedTime = 0.01f;
                        State = 11;
                    } else {
                        if (RunningSound!=null) {
                            // Disabling the AudioSource right after Play stops its playback, so
                            // the running loop ends here.
                            SoundSource.loop=false;
                            SoundSource.Play();
                            SoundSource.enabled = false;
                            State = 0;
                        }
                    }
                }
            }
        }
    }
}
