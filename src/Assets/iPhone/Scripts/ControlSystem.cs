/*
 * Keeps one control method active among those registered, and blocks it from enabling while any
 * control lock or UI lock is held. It also tracks screen rectangles where pointer input should be
 * ignored. Static entry points look up the ControlSystem component on the DataCore object and
 * mostly cache it in ActiveControl on first use. Deadzones are double-buffered: rectangles added
 * during a frame go into NewDeadzones, and LateUpdate swaps them into Deadzones, so BlockoutTest
 * and CheckBlockout see the rectangles submitted during the previous frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControlSystem : MonoBehaviour {

	/// <summary>
	/// The currently selected control method. ActiveControlMethod replaces it, LockControl and
	/// UnlockControl disable and re-enable it, and LookAt, SetRotation and Tare forward to it.
	/// </summary>
	public IControlMethod Active;

	/// <summary>
	/// Every control method known to the system. ActiveControlMethod calls DisableController on
	/// each non-null entry except the one being activated.
	/// </summary>
	List<IControlMethod> Controllers = new List<IControlMethod>();

	/// <summary>
	/// Cached component from the DataCore object, shared by the static accessors and filled lazily
	/// the first time any of them runs.
	/// </summary>
	static ControlSystem ActiveControl = null;

	void Start () {
	}

	/// <summary>
	/// Adds Meth at most once, so registering twice has no extra effect. Does nothing when DataCore
	/// has no ControlSystem component.
	/// </summary>
	public static void RegisterControlMethod(IControlMethod Meth)
	{
		ControlSystem Sys = DataCore.GetCore().GetComponent<ControlSystem>();

		if(Sys == null)
			return;

		if(!Sys.Controllers.Contains(Meth))
		{
			Sys.Controllers.Add(Meth);
		}
	}

	public static void UnregisterControlMethod(IControlMethod Meth)
	{
		ControlSystem Sys = DataCore.GetCore().GetComponent<ControlSystem>();
		
		if(Sys == null)
			return;

		Sys.Controllers.Remove(Meth);
	}

	public static IControlMethod GetActiveControlMethod()
	{
		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}
		
		if(ActiveControl==null)
			return null;

		return ActiveControl.Active;
	}
	/// <summary>
	/// Activates Meth and returns the method that was active before. Meth is added to Controllers
	/// if it is missing, and every other controller is disabled. Meth is then synced, and enabled
	/// only if no lock is held. A null Meth, or a missing system, returns null without changing
	/// anything.
	/// </summary>
	public static IControlMethod ActiveControlMethod(IControlMethod Meth)
	{

		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		if(ActiveControl==null)
			return null;

		if(Meth==null)
			return null;

		int ThisOne = ActiveControl.Controllers.IndexOf(Meth);

		if(ThisOne==-1)
		{
			ActiveControl.Controllers.Add(Meth);
		}

		for(int a = 0; a<ActiveControl.Controllers.Count; a++)
		{
			if(ActiveControl.Controllers[a]!=Meth)
			{
				if(ActiveControl.Controllers[a] != null)
					ActiveControl.Controllers[a].DisableController();
			}
		}

		IControlMethod Old = ActiveControl.Active;

		ActiveControl.Active = Meth;

		if(ActiveControl.Active!=null)
		{
			// While any control or UI lock is held, the new method stays disabled; UnlockControl
			// re-enables it once the control locks clear. Sync still runs either way.
			if(ActiveControl.UILocks.Count==0 && ActiveControl.ControlLocks.Count==0)
				ActiveControl.Active.EnableController();

			ActiveControl.Active.Sync();
		}


		return Old;
	}

	public static void LookAt(Vector3 V)
	{
		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		ActiveControl.Look(V);
	}

	public static void SetRotation(Quaternion Q)
	{
		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		ActiveControl.SetRot(Q);
	}

	public void Look(Vector3 V)
	{
		Active.LookAt(V);
	}

	public void SetRot(Quaternion V)
	{
		Active.SetRotation(V);
	}

	public static void BlockoutRect(Rect Rct)
	{
		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		ActiveControl.NewDeadzones.Add(Rct);
	}

	public void Blockout(Rect Rct)
	{
		NewDeadzones.Add(Rct);
	}

	/// <summary>
	/// Returns true when V lies outside every deadzone, meaning input at that point may be handled,
	/// and false when any rectangle contains it.
	/// </summary>
	public bool CheckBlockout(Vector2 V)
	{
		foreach(Rect R in Deadzones)
		{
			if(R.Contains(V))
				return false;
		}
		
		return true;
	}
	
	public static bool BlockoutTest(Vector2 V)
	{
		if(ActiveControl==null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		// With no ControlSystem present, nothing is blocked.
		if(ActiveControl==null)
			return true;
		
		foreach(Rect R in ActiveControl.Deadzones)
		{
			if(R.Contains(V))
				return false;
		}
		
		return true;
	}

	public static bool isUIActive()
	{
		if(ActiveControl==null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		if(ActiveControl.UILocks.Count>0)
			return true;

		return false;
	}

	/// <summary>
	/// Control locks are keyed by GameObject and duplicates are ignored, so a single UnlockControl
	/// from that object releases its lock. Only the first lock, when the count becomes 1, disables
	/// the active method.
	/// </summary>
	public static void LockControl(GameObject G)
	{
		Debug.Log(G.name + " Is Locking Control.");
		ControlSystem Core = DataCore.GetCore().GetComponent<ControlSystem>();

		if(Core == null)
			return;

		if(!Core.ControlLocks.Contains(G))
		{
			Core.ControlLocks.Add(G);
		}

		Debug.Log("There are now " + Core.ControlLocks.Count + " Active Control Locks");

		if(Core.ControlLocks.Count == 1 && Core.Active != null)
		{	Core.Active.DisableController();}
	}

	public static void UnlockControl(GameObject G)
	{
		Debug.Log(G.name + " Is Unlocking Control.");
		ControlSystem Core = DataCore.GetCore().GetComponent<ControlSystem>();
		
		if(Core == null)
			return;

		Core.ControlLocks.Remove(G);

		Debug.Log("There are now " + Core.ControlLocks.Count + " Active Control Locks");

		if(Core.Active == null)
			return;

		// The active method is re-enabled only after the last control lock is removed. Sync runs
		// on every unlock while a method is active.
		if(Core.ControlLocks.Count==0)
		{
			Debug.Log("Unlocking!");
			Core.Active.EnableController();
		}

		Core.Active.Sync();
	}

	/// <summary>
	/// True while at least one control lock or UI lock is held.
	/// </summary>
	public static bool isLocked
	{
		get
		{
			if(ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}

			if(ActiveControl.ControlLocks.Count > 0)
				return true;

			if(ActiveControl.UILocks.Count > 0)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Adds G even if it is already listed. List.Remove takes out only one entry, so each LockUI
	/// call needs its own UnlockUI.
	/// </summary>
	public static void LockUI(GameObject G)
	{
		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		ActiveControl.UILocks.Add(G);
	}

	public static void UnlockUI(GameObject G)
	{
		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		ActiveControl.UILocks.Remove(G);
	}

	public static bool StartControl()
	{
		return true;
	}

	public static bool EndControl()
	{
		return false;
	}

	public static void Tare()
	{
		if(ActiveControl == null)
		{
			ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
		}

		ActiveControl.Active.Sync();
	}

	/// <summary>
	/// Deadzones is read by the blockout tests, while NewDeadzones collects rectangles for the
	/// following frame.
	/// </summary>
	List<Rect> Deadzones = new List<Rect>();
	List<Rect> NewDeadzones = new List<Rect>();

	/// <summary>
	/// Publishes this frame's submitted rectangles and starts an empty list. A rectangle therefore
	/// stays active only if it is resubmitted every frame.
	/// </summary>
	void LateUpdate()
	{
		Deadzones = NewDeadzones;
		NewDeadzones = new List<Rect>();
	}

	List<GameObject> ControlLocks = new List<GameObject>();
	List<GameObject> UILocks = new List<GameObject>();

	public static bool TouchControls = false;
}
