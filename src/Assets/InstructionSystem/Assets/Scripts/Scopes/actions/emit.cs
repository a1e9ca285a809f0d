/*
 * Turns on emission of the named object's particle system and plays it. The step finishes once the
 * system has been seen playing and has then stopped.
 */
using UnityEngine;

public class emit : ScriptStep
{
    public string Target;

    private ParticleSystem Sys;

    private bool WasRunning;

    public override void Begin()
    {
        GameObject GO = Parent.GetObjectByName(Target);

        Sys = GO.GetComponent<ParticleSystem>();
        Sys.enableEmission = true;
        Sys.Play();
        WasRunning = false;
    }

    public override void OnUpdate()
    {
        // Playback must be seen at least once, so the step cannot finish before the system starts.
        if (Sys.isPlaying) { WasRunning = true; }

        if (!Sys.isPlaying && WasRunning) { Debug.Log("Emission Complete!"); Finished(); }
    }
}
