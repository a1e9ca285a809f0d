/*
 * Drives a scene that has a main camera carrying CameraAndMovement and CharacterMotor plus a
 * ControlSystem on DataCore. It feeds that scene mouse, key and touch input through Host and
 * checks the camera's pose frame by frame. Scene builds this setup and returns the controller each
 * test works on. Wrap, Facing and Still turn the transform's Euler angles into signed degrees and
 * compare them. The expected values assume 1/30 s per frame, so 10 units/s for 4 frames is 4/3
 * units and 150 frames is 5 s. They also assume mouse look turns 8 degrees per unit of axis per
 * frame.
 */
using UnityEngine;
using Xunit;

// Camera control: CameraAndMovement with CharacterMotor on the main camera, ControlSystem on DataCore, MoveTo/MoveToWithFocus.
public class CameraTests : EngineTest
{
	// SCENE.md 9: DataCore [ControlSystem]; Main Camera [Camera, CharacterMotor, CameraAndMovement], set up before it wakes.
	static CameraAndMovement Scene(CameraAndMovement.ControlMethod mode = CameraAndMovement.ControlMethod.MouseMove)
	{
		Add<ControlSystem>("DataCore");
		GameObject cam = Make("Main Camera");
		cam.SetActive(false);
		cam.AddComponent<Camera>();
		cam.AddComponent<CharacterMotor>();
		CameraAndMovement cm = cam.AddComponent<CameraAndMovement>();
		cm.Mode = mode;
		cm.MoveOverlayTexture = new Texture2D(64, 64);
		cam.SetActive(true);
		// One frame after reactivation lets the components run their first update before a test
		// reads or drives them.
		Frames(1);
		return cm;
	}

	/// <summary>
	/// The key goes down and back up before the single frame runs, and the tests expect that frame
	/// to register one press; for example, one LeftShift press toggles FlightMode.
	/// </summary>
	static void Press(KeyCode key) { Host.SetKey(key, true); Host.SetKey(key, false); Frames(1); }

	static Touch Finger(int id, float x, float y, TouchPhase phase, float dx = 0, float dy = 0)
	{
		return new Touch(id, new Vector2(x, y), new Vector2(dx, dy), phase);
	}

	/// <summary>
	/// Maps an angle into the signed range around zero, since C#'s % keeps the sign: 300 becomes
	/// -60 and -270 becomes 90.
	/// </summary>
	static float Wrap(float a) { a %= 360f; return a > 180f ? a - 360f : a < -180f ? a + 360f : a; }

	// Pitch (down is positive) and yaw of the camera, in degrees.
	static void Facing(Transform t, float pitch, float yaw)
	{
		Assert.Equal(pitch, Wrap(t.eulerAngles.x), 1);
		Assert.Equal(yaw, Wrap(t.eulerAngles.y), 1);
	}

	/// <summary>
	/// Position must match exactly over the frames, while the Euler angles may drift by 0.01
	/// degrees in total.
	/// </summary>
	static void Still(Transform t, int frames)
	{
		Vector3 p = t.position;
		Vector3 r = t.eulerAngles;
		Frames(frames);
		Assert.True(t.position == p && (t.eulerAngles - r).magnitude < 0.01f);
	}

	// UI drawn over the view: claims its area every OnGUI, as IndustrialUI does.
	class Panel : MonoBehaviour
	{
		/// <summary>
		/// The click test sets this to the rectangle from (0,0) to (300,200), which covers the
		/// point it presses on.
		/// </summary>
		public Rect Area;
		void OnGUI() { ControlSystem.BlockoutRect(Area); }
	}

	[Fact]
	public void MouseLooksWithinItsLimitsKeysWalkShiftFliesAndTabFreesTheMouse()
	{
		CameraAndMovement cm = Scene();
		Transform t = cm.transform;
		CharacterMotor motor = cm.GetComponent<CharacterMotor>();

		// At 8 degrees per unit, Mouse Y 10 would pitch 80 up, so the expected -60 shows the
		// limit; Mouse X 2 gives 16 degrees of yaw.
		Host.SetAxis("Mouse X", 2);
		Host.SetAxis("Mouse Y", 10);
		Frames(1);
		Facing(t, -60, 16);  // looked right and up, up to the 60 degree limit
		Host.SetAxis("Mouse X", 0);
		// From -60, Mouse Y -5 pitches 40 back down, to -20.
		Host.SetAxis("Mouse Y", -5);
		Frames(1);
		Facing(t, -20, 16);
		Host.SetAxis("Mouse Y", 0);

		Host.SetAxis("Vertical", 1);
		Frames(4);
		Host.SetAxis("Vertical", 0);
		// The two idle frames show that walking stops with the input: 4/3 is exactly four frames
		// at 10 units/s.
		Frames(2);
		Assert.Equal(4f / 3f, t.position.magnitude, 3);  // 10 units/s for 4 frames, where the camera faces
		// The walk follows the camera's full facing, pitch included, so the position lies along
		// t.forward.
		Assert.Equal(1f, Vector3.Dot(t.position.normalized, t.forward), 3);

		Press(KeyCode.LeftShift);
		Assert.True(cm.FlightMode);
		// Flight mode sets the motor's gravity to zero, and leaving it brings back 10.
		Assert.Equal(0f, motor.movement.gravity);
		Press(KeyCode.LeftShift);
		Assert.False(cm.FlightMode);
		Assert.Equal(10f, motor.movement.gravity);

		Host.SetAxis("Vertical", 1);
		Frames(1);
		// Vertical is still held here, so freeing the mouse must also clear the motor's input
		// direction.
		Press(KeyCode.Tab);
		Assert.True(Cursor.visible);
		Assert.True(motor.inputMoveDirection == Vector3.zero);
		Host.SetAxis("Mouse X", 5);
		// With the mouse free, Mouse X 5 turns nothing.
		Still(t, 3);
		Press(KeyCode.Tab);
		Assert.False(Cursor.visible);
		// Capturing the mouse again applies Mouse X 5 on the Press frame: 16 + 5 × 8 = 56.
		Facing(t, -20, 56);
	}

	[Fact]
	public void InClickModeOnlyAClickOutsideBlockedAreasTurnsTheView()
	{
		CameraAndMovement cm = Scene(CameraAndMovement.ControlMethod.MouseClick);
		Transform t = cm.transform;
		Add<Panel>("Panel").Area = new Rect(0, 0, 300, 200);
		Host.SetAxis("Mouse X", 2);
		// In click mode, mouse movement with no button held turns nothing.
		Still(t, 2);

		// (100,100) lies inside the panel's area, so the press is expected to leave the cursor
		// visible and the view still.
		Host.SetMousePosition(new Vector3(100, 100, 0));
		Host.SetMouseButton(0, true);
		Still(t, 2);  // pressed on the panel
		Assert.True(Cursor.visible);
		Host.SetMouseButton(0, false);
		Frames(1);

		// A press outside the panel hides the cursor and turns the view: two frames of Mouse X 2
		// at 8 degrees give 32.
		Host.SetMousePosition(new Vector3(640, 400, 0));
		Host.SetMouseButton(0, true);
		Frames(2);
		Assert.False(Cursor.visible);
		Facing(t, 0, 32);
		Host.SetMouseButton(0, false);
		Frames(1);
		// Releasing the button shows the cursor again, and the view stays still even though Mouse
		// X is still 2.
		Assert.True(Cursor.visible);
		Still(t, 2);
	}

	[Fact]
	public void TouchModesWalkAndTurnWithFingersAndTheArrowOverlay()
	{
		// Touchscreen1: the first finger turns and walks by its drag, a second one pitches.
		CameraAndMovement cm = Scene(CameraAndMovement.ControlMethod.Touchscreen1);
		Transform t = cm.transform;
		Host.SetTouches(Finger(0, 600, 100, TouchPhase.Began));
		Frames(1);
		Host.SetTouches(Finger(0, 630, 300, TouchPhase.Moved, 30, 200));
		Frames(1);
		// A horizontal drag of 30 gives 30 degrees of yaw.
		Facing(t, 0, 30);
		Vector3 p = t.position;
		Frames(3);  // finger held up there: keeps walking forward
		Assert.Equal(1f, Vector3.Dot((t.position - p).normalized, t.forward), 3);
		Host.SetTouches(Finger(0, 630, 300, TouchPhase.Stationary), Finger(1, 1000, 300, TouchPhase.Began));
		Frames(1);
		Host.SetTouches(Finger(0, 630, 300, TouchPhase.Stationary), Finger(1, 1000, 380, TouchPhase.Moved, 0, 80));
		Frames(1);
		// The second finger's drag of 80 in y pitches the view 40 degrees up while the first
		// finger holds still.
		Facing(t, -40, 30);
		Host.SetTouches(Finger(0, 630, 300, TouchPhase.Ended), Finger(1, 1000, 380, TouchPhase.Ended));
		Frames(1);
		// Once both fingers have ended, walking and turning stop.
		Still(t, 2);

		// Touchscreen2: holding the overlay's up arrow (bottom left, widened by the screen's aspect) walks, a drag elsewhere turns.
		Host.Clear();
		cm = Scene(CameraAndMovement.ControlMethod.Touchscreen2);
		t = cm.transform;
		Host.SetTouches(Finger(0, 220, 220, TouchPhase.Began));
		Frames(3);
		// The up arrow moves straight forward only, so x stays exactly zero.
		Assert.True(t.position.z > 0.4f && t.position.x == 0f);
		Host.SetTouches(Finger(0, 220, 220, TouchPhase.Ended));
		Frames(1);
		Still(t, 2);
		Host.SetTouches(Finger(0, 350, 130, TouchPhase.Began));  // right arrow
		Frames(3);
		Assert.True(t.position.x > 0.4f);
		Host.SetTouches(Finger(0, 350, 130, TouchPhase.Ended));
		Frames(1);
		Vector3 q = t.position;
		Host.SetTouches(Finger(1, 800, 400, TouchPhase.Began));
		Frames(1);
		// In this mode a drag of -30 in x turns the yaw to +30, the opposite sign to
		// Touchscreen1's drag.
		Host.SetTouches(Finger(1, 770, 400, TouchPhase.Moved, -30, 0));
		Frames(1);
		Facing(t, 0, 30);

		// On a portrait screen the arrows are narrower but still there.
		Host.SetTouches(Finger(1, 770, 400, TouchPhase.Ended));
		// The view has been turned to yaw 30 by now, so the portrait check measures movement along
		// t.forward rather than along z.
		Host.SetScreen(720, 1280);
		Frames(1);
		Host.SetTouches(Finger(0, 130, 380, TouchPhase.Began));
		Frames(3);
		Assert.True(Vector3.Dot(t.position - q, t.forward) > 0.4f);
	}

	[Fact]
	public void ControlLocksDisableTheControllerUntilTheLastIsReleased()
	{
		CameraAndMovement cm = Scene();
		Transform t = cm.transform;
		CharacterMotor motor = cm.GetComponent<CharacterMotor>();
		GameObject script = Make("Script"), mover = Make("Mover"), panel = Make("Panel");
		Host.SetAxis("Vertical", 1);
		Host.SetAxis("Mouse X", 1);
		// One frame with Vertical and Mouse X held shows the input is live before the locks are
		// taken.
		Frames(1);

		// Two owners take locks; the controller stays off until both have unlocked.
		ControlSystem.LockControl(script);
		ControlSystem.LockControl(mover);
		Assert.True(ControlSystem.isLocked);
		Assert.False(motor.enabled);
		Still(t, 2);
		ControlSystem.UnlockControl(script);
		// With one lock still held, the camera stays still.
		Still(t, 2);
		ControlSystem.UnlockControl(mover);
		Assert.False(ControlSystem.isLocked);
		Assert.True(motor.enabled);
		Vector3 p = t.position;
		Frames(2);
		Assert.True(t.position != p);

		// A UI lock keeps the controller on but stops the walking.
		ControlSystem.LockUI(panel);
		Assert.True(ControlSystem.isLocked);
		// One frame passes before p is sampled; the two frames after it must show no movement even
		// though Vertical is still held.
		Frames(1);
		p = t.position;
		Frames(2);
		Assert.True(t.position == p);
		ControlSystem.UnlockUI(panel);
		Frames(2);
		// Releasing the UI lock resumes walking with the same held input.
		Assert.True(t.position != p);
	}

	[Fact]
	public void LookAtAndSetRotationTurnTheCameraAndTareKeepsTheView()
	{
		CameraAndMovement cm = Scene();
		Transform t = cm.transform;
		// From the origin, (10,0,10) lies 45 degrees to the right with no pitch.
		ControlSystem.LookAt(new Vector3(10, 0, 10));
		Facing(t, 0, 45);
		ControlSystem.SetRotation(Quaternion.Euler(25, -90, 0));
		Facing(t, 25, -90);

		ControlSystem.Tare();
		Frames(2);
		// Tare leaves the view as it was set.
		Facing(t, 25, -90);
		// Mouse Y 1 turns 8 degrees up from pitch 25, to 17.
		Host.SetAxis("Mouse Y", 1);
		Frames(1);
		Facing(t, 17, -90);  // mouse look goes on from the view it was given
	}

	[Fact]
	public void AScriptsEndGivesMouseLookTheViewItRestored()
	{
		Transform t = Scene().transform;
		// The lamp is above and ahead, so the script turns the camera up toward it; the expected
		// (0,0) afterwards is the starting view, not the lamp.
		Make("Lamp").transform.position = new Vector3(0, 3, 9);
		ScriptSystem s = ScriptSystem.RunScript("<script><rotatecamera target='Lamp' duration='0.5'/></script>");
		RunUntil(() => !s.Playing);
		// Two frames after the script ends give mouse look time to apply its own angles over the
		// restored view.
		Frames(2);
		Facing(t, 0, 0);
	}

	[Fact]
	public void MoveToWalksToItsTargetThenGivesControlBack()
	{
		CameraAndMovement cm = Scene();
		Transform t = cm.transform;
		GameObject view = Make("Viewpoint");
		view.transform.position = new Vector3(6, 0, 8);
		view.transform.rotation = Quaternion.Euler(20, 90, 0);
		MoveTo mt = t.gameObject.AddComponent<MoveTo>();  // as ScriptSystem's walk-back adds it to the camera
		mt.Target = view.transform;
		// Ten frames into the walk, ControlSystem is locked and the controller's Movement is off.
		Frames(10);
		Assert.True(ControlSystem.isLocked);
		Assert.False(cm.Movement);

		// The target is 10 units from the origin, so reaching 98% of the way leaves at most 0.2.
		RunUntil(() => !mt.enabled);
		Assert.True((t.position - view.transform.position).magnitude <= 0.2f);  // 98% of the way
		Facing(t, 20, 90);
		Assert.False(ControlSystem.isLocked);
		// With control back, mouse look keeps the target's rotation instead of resetting it.
		Frames(2);
		Facing(t, 20, 90);
		Host.SetAxis("Vertical", 1);
		Vector3 p = t.position;
		Frames(2);
		Assert.True(t.position != p);

		// The target goes away on the way (the walk-back target is destroyed): MoveTo gives up and control comes back.
		view.transform.position = new Vector3(-20, 0, 0);
		// Re-enabling sends the camera toward the moved target 20 units away, so it is still
		// walking when the target is destroyed.
		mt.enabled = true;
		Frames(3);
		Assert.True(ControlSystem.isLocked);
		Object.Destroy(view);
		Frames(2);
		// MoveTo removes itself from the camera and gives back both the lock and Movement.
		Assert.Null(t.GetComponent<MoveTo>());
		Assert.False(ControlSystem.isLocked);
		Assert.True(cm.Movement);
	}

	[Fact]
	public void MoveToWithFocusGoesToItsTargetLookingAtTheFocus()
	{
		CameraAndMovement cm = Scene();
		Transform t = cm.transform;
		GameObject point = Make("Point"), valve = Make("Valve");
		point.transform.position = new Vector3(0, 0, 10);
		valve.transform.position = new Vector3(3, -2, 14);
		MoveToWithFocus mf = t.gameObject.AddComponent<MoveToWithFocus>();
		mf.Target = point.transform;
		mf.LookAtTarget = valve.transform;
		// One frame lets MoveToWithFocus start before Go is called.
		Frames(1);

		mf.Go();  // 10 units at 2 units/s
		// 75 frames are 2.5 s, half of the 10 units at 2 units/s, so z is 5 and the camera must
		// already face the valve.
		Frames(75);
		Assert.True(ControlSystem.isLocked);
		Assert.Equal(5f, t.position.z, 1);
		Assert.Equal(1f, Vector3.Dot(t.forward, (valve.transform.position - t.position).normalized), 3);

		// 155 frames in total pass the 5 s the walk needs, so the camera ends exactly on the point
		// and still faces the valve two frames after unlocking.
		Frames(80);
		Assert.True(t.position == point.transform.position);
		Assert.False(ControlSystem.isLocked);
		Frames(2);
		Assert.Equal(1f, Vector3.Dot(t.forward, (valve.transform.position - t.position).normalized), 3);
	}
}
