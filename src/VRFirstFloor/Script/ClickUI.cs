/*
 * Casts a ray from this object each frame to find what it looks at and collects that target's
 * interactions through an Interactor. A single interaction runs on a click or the E key. Several
 * interactions open a side menu of buttons drawn in OnGUI, with player control locked until one is
 * chosen, Cancel is pressed or the ray loses its target. Update owns Target and Int, and OnGUI
 * reads them to draw the hint label and the menu.
 */
using UnityEngine;

public class ClickUI : MonoBehaviour
{
	public float Distance = 10.0f;
	public LayerMask ColliderLayer;
	public Texture2D Black;
	public GUISkin Skin;
	public GUISkin HighResSkin;
	
	GameObject Target;
	Interactor Int;
	bool Interacting = false;
	private float Timing = -1;
	
	void Start()
	{
	}

	void OnGUI()
	{
		if (Skin!=null)
		{
			GUI.skin = Skin;
		}
		// On screens above 150 dpi the high-res skin replaces the normal one for the hint label.
		if (Screen.dpi > 150)
		{
			GUI.skin = HighResSkin;
		}

		if (Int!=null)
		{
			Int.GetInteractions(Target);
			
			GUIStyle St = GUI.skin.label;
			St.alignment = TextAnchor.MiddleCenter;
			
			// One interaction is named directly. With several, the label reads "Use" plus the
			// target's InteractionNamer name, or its object name when it has none.
			if (Int.Interactions.Count==1)
			{
				GUI.Label(new Rect(0,Screen.height/2-15,Screen.width,30),Int.Interactions[0],St);
			}
			else
			{
				string Name = Target.name;
				InteractionNamer I = Target.GetComponent<InteractionNamer>();
				if (I!=null)
				{
					Name = I.Name;
				}
				GUI.Label(new Rect(0,Screen.height/2-15,Screen.width,30),"Use "+Name,St);
			}
		}
		
		if (Interacting)
		{
			GUI.skin = Skin;
			float Perc = 1.0f;
			// Timing holds the click time. SmoothStep fades the menu in over one second, after
			// which Timing is reset to -1 and the menu is drawn fully opaque.
			if (Timing!=-1)
			{
				Perc = Mathf.SmoothStep(0,1,Time.time-Timing);

				if (Perc>=1.0f)
				{
					Timing = -1;
				}
			}
			
			// The menu fills the right third of the screen. Integer division applies first, so a
			// width of 1000 gives x 666 and width 333.
			Rect r = new Rect(Screen.width/3*2,0,Screen.width/3,Screen.height);
			
			GUI.color = new Color(1,1,1,0.2f*Perc);
			GUI.DrawTexture(r,Black);
			GUI.color = new Color(1,1,1,Perc);
			
			int Buttons = Int.Interactions.Count+1;
			
			int H = 30+10;
			
			// Centres the button column vertically. With a height of 600 and two interactions
			// there are 3 buttons, including Cancel, of 40 px each, so the first button starts at
			// (600-120)/2 = 240.
			float T = Screen.height-H*Buttons;
			T = T / 2.0f;
			
			float Yp = T;
			
			for (int p = 0; p < Int.Interactions.Count; p++)
			{
				if (GUI.Button(new Rect(r.x+10,Yp,r.width-20,H-10),Int.Interactions[p]))
				{
					Int.Interact(Int.Interactions[p]);
					Interacting = false;
					// Each path that closes the menu also unlocks control, pairing with the
					// LockControl call in Update.
					ControlSystem.UnlockControl(this.gameObject);
				}

				Yp += H;
			}

			if (GUI.Button(new Rect(r.x+10,Yp,r.width-20,H-10),"Cancel"))
			{
				Interacting = false;
				ControlSystem.UnlockControl(this.gameObject);
			}
			
			GUI.color = Color.white;
		}
	}

	void Update()
	{
		RaycastHit Hit;
		Hit = new RaycastHit();
		if (Physics.Raycast(transform.position,transform.forward,out Hit,Distance,ColliderLayer))
		{
			if (Hit.transform.gameObject!=Target)
			{
				Target = Hit.transform.gameObject;
				Int = new Interactor(Target);
				
				// Targets with no interactions are dropped, so no hint is shown for them.
				if (Int.Interactions.Count==0)
				{
					Int = null;
					Target = null;
				}
			}

			if (Int!=null && (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E)))
			{
				if (Int.Interactions.Count==1)
				{
					Int.Interact(Int.Interactions[0]);
					// Clears the target after a direct interaction so the next frame's ray builds
					// a fresh Interactor.
					Int = null;
					Target = null;
				}
				else if (Int.Interactions.Count>1)
				{
					Interacting = true;
					Timing = Time.time;
					ControlSystem.LockControl(this.gameObject);
				}
			}
		}
		else
		{
			// Losing the target while the menu is open closes the menu and releases control.
			if (Interacting)
			{
				Interacting = false;
				ControlSystem.UnlockControl(this.gameObject);
			}
			
			Target = null;
			Int = null;
		}
	}
}
