/*
 * Drives a first-person camera rig: every frame Update reads keyboard, mouse or touch input
 * according to Mode, turns this object (and, when RedirectY is set, pitches that transform
 * separately) and feeds a shaped move direction to the cached CharacterMotor. The static Active
 * flag is shared by every instance; Tab, Enable/Disable and the controller methods flip it, and
 * while it is false Update returns right after the Shift and Tab handling. Pitch lives in
 * rotationY rather than being read back from the transform, so after other code rotates the object
 * Tare must resync it. In Touchscreen2 mode OnGUI draws the arrow overlay and rebuilds the hit
 * rectangles that the next Update tests touches against. Static helpers locate the instance on
 * Camera.main or its parent.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/talnevioSite Camera Control")]
public class CameraAndMovement : MonoBehaviour, IControlMethod {
    /// <summary>
    /// Shared by all instances; Start sets it true, and Enable and Disable return the value it had
    /// before the call.
    /// </summary>
    public static bool Active = true;

	private class DeadZone {
		public Rect Zone;
		public int ID;
		public bool Set;
	}

	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
    public enum ControlMethod { MouseMove = 0, MouseClick = 1, Touchscreen1 = 2, Touchscreen2 = 3 }
    public enum MouseCursorState { always = 0, never = 1, ontab = 2, whenlocked = 3 }
    /// <summary>
    /// Picks what the mouse path in Update rotates: yaw and pitch, yaw only via Transform.Rotate,
    /// or clamped pitch only.
    /// </summary>
    public RotationAxes axes;
    public Vector2 TouchSensitivity = new Vector2(1f, .5f);
    public Vector2 MouseSensitivity = new Vector2(8,8);
    public float TouchMovementSensitivity = 4f;
    public float MovementSensitivity = 1f;
    public Texture2D MoveOverlayTexture;
    public MouseCursorState AutoMouseCursor;
    public AnimationClip UIAnimation;
    public bool FlightMode;
    public ControlMethod Mode;
    /// <summary>
    /// Set by Update the first time touches arrive with multi-touch enabled; nothing here clears it
    /// again.
    /// </summary>
    [HideInInspector]
    public bool Convertible; // For Software detection

    /// <summary>
    /// Movement gates writing to the motor. Turning gates rotation and, in MouseClick mode, is true
    /// only while the left button is held after a press that passed ControlSystem.BlockoutTest.
    /// </summary>
    public bool Movement = true;
    public bool Turning = true;

    /// <summary>
    /// Pitch limits in degrees for rotationY, also the window Tare wraps a read-back angle into.
    /// </summary>
    private float minimumY = -60F;
    private float maximumY = 60F;
    /// <summary>
    /// Accumulated pitch; the transform receives its negation (positive in Touchscreen2), and
    /// keeping it here avoids reading the 0 to 360 euler value back for clamping.
    /// </summary>
    private float rotationY = 0F;
    /// <summary>
    /// False until the first Update, which seeds MovementTouchOrigin with the mouse position.
    /// </summary>
    private bool WasActive;
    /// <summary>
    /// Yaw captured when the movement finger touched down; Touchscreen1 adds the finger's
    /// horizontal offset to it and restores it on cancel.
    /// </summary>
    private float RotationBase;
    /// <summary>
    /// -1 means no finger is assigned; touch fingerId values are matched against these slots.
    /// </summary>
    private int MovementTouchID = -1;
    private int RotationTouchID = -1;
    private Vector2 MovementTouchOrigin;
    private Vector2 RotationTouchOrigin;
    private Vector3 MovementVector;
    private CharacterMotor motor;

    /// <summary>
    /// GUI-space rectangles (origin top-left) rebuilt by OnGUI in Touchscreen2 mode; while
    /// zero-sized, Within never matches them because x &gt;= 0 and x &lt; 0 cannot both hold.
    /// </summary>
    private Rect ClipRegion = new Rect(0,0,0,0); //empty for now
    private Rect UpRegion = new Rect(0, 0, 0, 0);
    private Rect DownRegion = new Rect(0, 0, 0, 0);
    private Rect LeftRegion = new Rect(0, 0, 0, 0);
    private Rect RightRegion = new Rect(0, 0, 0, 0);

    public bool UsingTouchControls = true;
    /// <summary>
    /// Optional transform that takes the pitch so this object only yaws; when null both angles stay
    /// on this object.
    /// </summary>
    public Transform RedirectY;

    /*
     * Directly set the global rotation of the camera to the required rotation.
     * NOTE: This wont have any affect on the rotation behavior of the camera; If you don't disable the
     * camera component, it will result in the object effectively snapping back to pointing forwards after
     * a small delay.
     * 
     * This is mainly used when tracking objects with the camera system via calculating the angle needed
     * to point at it, and then setting it smoothly (via Quaternion.Slerp).
     */
    public static void SetGlobalRotation(Quaternion Q) {
        // Does nothing when no instance is found on the main camera or its parent.
        CameraAndMovement CAM = GetInstance();

        if (CAM == null) {
            return;
        } else {
            // Applies Q, remembers a point one unit ahead along the new forward, drops roll from
            // this object, then aims RedirectY at that point so the view still faces where Q
            // pointed. rotationY is not updated here, so Tare is needed before Update next writes
            // pitch from it.
            if (CAM.RedirectY) {
                CAM.transform.rotation = Q;
                Vector3 curForward = CAM.transform.position + CAM.transform.forward;
                Vector3 euler = Q.eulerAngles;
                euler.z = 0;
                CAM.transform.rotation = Quaternion.Euler(euler);
                CAM.RedirectY.LookAt(curForward, CAM.RedirectY.up);
            } else {
                CAM.transform.rotation = Q;
            }
        }
    }

    /*
     * Fetch the instance of this class that is currently attached to the camera.
     */
    public static CameraAndMovement GetInstance() {
        // Looks for the component on the main camera first, then on the camera's direct parent;
        // returns null when neither has it.
        CameraAndMovement CAM = Camera.main.GetComponent<CameraAndMovement>();

        if (CAM == null) {
            if (Camera.main.transform.parent != null) {
                CAM = Camera.main.transform.parent.gameObject.GetComponent<CameraAndMovement>();
            }
        }

        return CAM;
    }

    /*
     * Enable the entire camera control system
     */
    public static bool Enable() {
        CameraAndMovement CAM = GetInstance();

        if (CAM == null) {
            return false;
        } else {
            // The earlier Active value is returned so a caller can restore it; Tare syncs
            // rotationY with the current pitch so the next Update does not jump.
            bool prev = Active;
            CAM.enabled = true;
            CAM.EnableMovement();
            CAM.Tare();
            return prev;
        }
    }

    /*
     * Disable the entire camera control system.
     */
    public static bool Disable() {
        CameraAndMovement CAM = GetInstance();

        if (CAM == null) {
            return false;
        } else {
            // Unlike Enable this leaves the component enabled; DisableMovement stops the motor and
            // clears Active.
            bool prev = Active;
            CAM.DisableMovement();
            return prev;
        }
    }

    /// <summary>
    /// Flight sets the motor's gravity to zero; leaving it sets gravity back to 10. Relies on Start
    /// having cached motor.
    /// </summary>
    public void ToggleFlight() {
        if (FlightMode) {
            FlightMode = false;
            motor.movement.gravity = 10f;
        } else {
            FlightMode = true;
            motor.movement.gravity = 0f;
        }
    }

	void Update () {
        // Seeding the origin here makes the first pointer delta zero instead of the distance from
        // (0, 0).
        if (!WasActive) {
            MovementTouchOrigin = Input.mousePosition;
            WasActive = true;
        }

        if (Input.GetKeyDown(KeyCode.LeftShift)) {
            ToggleFlight();
        }

        // Tab toggles Active except in MouseClick mode, where the button already controls turning;
        // cursor visibility follows unless AutoMouseCursor is never.
        if (Input.GetKeyDown(KeyCode.Tab)) {
            if (Mode != ControlMethod.MouseClick) {
                if (Active) {
                    Active = false; 
                    if (AutoMouseCursor != MouseCursorState.never) {
                        Cursor.visible = true;
                    }

                    // Zeroing velocity and input direction stops the character from coasting while
                    // control is off.
                    CharacterMotor CM = GetComponent<CharacterMotor>();

                    if (CM != null) {
                        CM.SetVelocity(Vector3.zero);
                        CM.inputMoveDirection =  Vector3.zero;
                    }
                } else {
                   
                    Active = true;
                    if (AutoMouseCursor != MouseCursorState.never) {
                        Cursor.visible = false;
                    }
                }
            }
        }

        // Everything below, including the motor update, runs only while Active.
        if (!Active) {
            return;
        }

        if (Input.touches.Length > 0 && Input.multiTouchEnabled) {
            Debug.Log("This system is convertible!");
            Convertible = true;
        }

        // A left press starts turning only when BlockoutTest returns true for the cursor, and the
        // release ends it; resetting the origin keeps the first drag delta from spanning the whole
        // press.
        if (Mode == ControlMethod.MouseClick) {
            if (Input.GetMouseButtonDown(0)) {
                // Check if there is not a GUI element beneath this
                bool Blocked = ControlSystem.BlockoutTest(Input.mousePosition);

                if (Blocked) {
                    Cursor.visible = false;
                    Turning = true;
                    MovementTouchOrigin = Input.mousePosition;
                }
            }
            if (Input.GetMouseButtonUp(0) && Turning) {
                Turning = false;
                Cursor.visible = true;
            }
        }

        UsingTouchControls = false;

        // Keyboard or gamepad axes in local space: x strafes, z moves forward; touch modes add
        // MovementVector to this later.
        Vector3 Move = new Vector3(Input.GetAxis ("Horizontal"), 0, Input.GetAxis ("Vertical"));

        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0) {
            if (!Input.GetMouseButton(0)) {
                UsingTouchControls = false;
            }
        }

        if (Turning) {
            if (Mode == ControlMethod.MouseMove || Mode == ControlMethod.MouseClick) {
                if (axes == RotationAxes.MouseXAndY) {
                    /*
                     * When using touch-controls, the mouse cannot be hidden, so instead
                     * it will track when its moving to process this.
                     */
                    if (UsingTouchControls) {
                        float rotationX = transform.localEulerAngles.y + (MovementTouchOrigin.x - Input.mousePosition.x) * (TouchSensitivity.x / 2f);
                        rotationY += (MovementTouchOrigin.y - Input.mousePosition.y) * (TouchSensitivity.y / 2f) * MouseSensitivity.y;

                        rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
                        if (RedirectY) {
                            transform.localEulerAngles = new Vector3(0, rotationX, 0);
                            RedirectY.localEulerAngles = new Vector3(-rotationY, 0, 0);
                        } else {
                            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
                        }
                        
                        MovementTouchOrigin = Input.mousePosition;
                    } else {
                        // Yaw builds on the current local y angle while pitch accumulates in
                        // rotationY and is clamped: rotationY 55 plus a Mouse Y of 1 times
                        // sensitivity 8 gives 63, clamped to 60.
                        float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * MouseSensitivity.x;

                        rotationY += Input.GetAxis("Mouse Y") * MouseSensitivity.y;
                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                        // With RedirectY the body keeps only yaw and the child takes the pitch, so
                        // the motor direction computed from this rotation stays level.
                        if (RedirectY) {
                            transform.localEulerAngles = new Vector3(0, rotationX, 0);
                            RedirectY.localEulerAngles = new Vector3(-rotationY, 0, 0);
                        } else {
                            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
                        }
                    }
                        MovementTouchOrigin = Input.mousePosition;
                } else if (axes == RotationAxes.MouseX) {
                    // Relative yaw only, with no clamp; pitch is left untouched.
                    transform.Rotate(0, Input.GetAxis("Mouse X") * MouseSensitivity.x, 0);
                } else {
                    // Pitch only; yaw is copied from the current transform.
                    rotationY += Input.GetAxis("Mouse Y") * MouseSensitivity.y;
                    rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                    transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
                }
            }
        }

        // Touchscreen1: the first finger down yaws with its horizontal offset and drives forward
        // or back with its vertical offset; a second finger sets pitch. Further fingers are
        // ignored until a slot frees up.
        if (Mode == ControlMethod.Touchscreen1) {
            foreach (Touch touch in Input.touches)
            {

                if (touch.phase == TouchPhase.Began)
                {
                    if (MovementTouchID == -1)
                    {
                        MovementTouchID = touch.fingerId;
                        MovementTouchOrigin = touch.position;
                        RotationBase = transform.localEulerAngles.y;
                    }
                    else if (RotationTouchID == -1)
                    {
                        RotationTouchID = touch.fingerId;
                        RotationTouchOrigin = touch.position;
                    }
                }

                if (touch.phase == TouchPhase.Ended)
                {
                    // A finished movement touch keeps the yaw it reached and stops forward motion.
                    if (touch.fingerId == MovementTouchID)
                    {
                        MovementTouchID = -1;
                        RotationBase = 0;
                        MovementTouchOrigin = Vector2.zero;
                        MovementVector = Vector3.zero;
                    }

                    if (touch.fingerId == RotationTouchID)
                    {
                        RotationTouchID = -1;
                        RotationTouchOrigin = Vector3.zero;
                    }
                }

                if (touch.phase == TouchPhase.Canceled)
                {
                    // A cancelled movement touch puts yaw back to where it started.
                    if (touch.fingerId == MovementTouchID)
                    {
                        MovementTouchID = -1;
                        transform.localEulerAngles = new Vector3(0, RotationBase, 0);
                        RotationBase = 0;
                        MovementTouchOrigin = Vector2.zero;
                        MovementVector = Vector3.zero;
                    }

                    if (touch.fingerId == RotationTouchID)
                    {
                        RotationTouchID = -1;
                        RotationTouchOrigin = Vector3.zero;
                    }
                }

                if (touch.phase == TouchPhase.Moved)
                {
                    if (touch.fingerId == MovementTouchID)
                    {
                        // Yaw is absolute from the touch origin, not a per-frame delta: with
                        // TouchSensitivity.x 1, a finger 30 pixels right of where it started gives
                        // RotationBase + 30 degrees.
                        float XChangeAmount = (touch.position.x - MovementTouchOrigin.x) * TouchSensitivity.x;
                        float newX = RotationBase + XChangeAmount;

                        transform.localEulerAngles = new Vector3(-rotationY, newX, 0);

                        /*
                         * The Z axis is not directly associated here because moving the finger further moves the
                         * object by ever diminishing amounts.
                         */
                        float ZChangeAmount = (touch.position.y - MovementTouchOrigin.y) * TouchSensitivity.y;

                        // A dead zone of 10 / TouchSensitivity.y is first removed toward zero:
                        // with sensitivity 0.5 a 100-pixel upward drag gives 50 − 20 = 30, and any
                        // drag within 40 pixels gives 0.
                        if (ZChangeAmount > 0) {
                            ZChangeAmount -= 10f / TouchSensitivity.y; //Shift value

                            if (ZChangeAmount < 0) {
                                ZChangeAmount = 0;
                            }
                        } else if (ZChangeAmount < 0) {
                            ZChangeAmount += 10f / TouchSensitivity.y;

                            if (ZChangeAmount > 0) {
                                ZChangeAmount = 0;
                            }
                        }

                        // The square root keeps the sign and compresses large drags, so 30 becomes
                        // about 5.48.
                        if (ZChangeAmount > 0) {
                            ZChangeAmount = Mathf.Sqrt(ZChangeAmount);
                        } else {
                            ZChangeAmount = -Mathf.Sqrt(Mathf.Abs(ZChangeAmount));
                        }
                        MovementVector = new Vector3(0, 0, ZChangeAmount);

                        if (Movement) {
                            motor.inputMoveDirection = (transform.rotation * Move);
                        }
                    }

                    if (Turning)
                        if (touch.fingerId == RotationTouchID)
                          {
                            // Pitch is set absolutely from the second finger's vertical offset,
                            // scaled and clamped to ±60 degrees.
                            float ZChangeAmount = (touch.position.y - RotationTouchOrigin.y) * TouchSensitivity.y;

                            rotationY = ZChangeAmount;
                            rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
                            transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
                        }
                }
            }
        }

        // Touchscreen2: touches inside the overlay drawn by OnGUI pick a fixed direction; one
        // touch elsewhere turns the view by its per-frame delta.
        if (Mode == ControlMethod.Touchscreen2) {
            foreach (Touch touch in Input.touches) {
                Vector2 ConvPos = touch.position;
                // Touch positions start at the bottom-left but GUI rectangles at the top-left, so
                // y is flipped before the hit tests.
                ConvPos.y = (Screen.height - touch.position.y);

                // Ended and cancelled touches are skipped so only held touches set a direction;
                // since OnGUI clears MovementVector on each pass, a direction lasts only while a
                // finger stays on an arrow.
                if (Within(ConvPos, ClipRegion)) {
                    // Directional overlay
                    if (touch.phase == TouchPhase.Ended
                     || touch.phase == TouchPhase.Canceled) {
                        continue;
                    }

                    // Arrows are tested up, down, left, right with the first match winning, each
                    // giving a fixed 0.8 along one axis.
                    if (Within(ConvPos, UpRegion)) {
                        MovementVector = new Vector3(0, 0, .8f);
                    } else if (Within(ConvPos, DownRegion)) {
                        MovementVector = new Vector3(0, 0, -.8f);
                    } else if (Within(ConvPos, LeftRegion)) {
                        MovementVector = new Vector3(-.8f, 0, 0);
                    } else if (Within(ConvPos, RightRegion)) {
                        MovementVector = new Vector3(.8f, 0, 0);
                    }
                } else {
                    // Outside the overlay the first finger to touch down becomes the look finger.
                    if (touch.phase == TouchPhase.Began) {
                        if (MovementTouchID == -1) {
                            MovementTouchID = touch.fingerId;
                            MovementTouchOrigin = touch.position;
                            RotationBase = transform.localEulerAngles.y;
                        }
                    }

                    if (touch.phase == TouchPhase.Ended
                     || touch.phase == TouchPhase.Canceled) {
                        if (touch.fingerId == MovementTouchID) {
                            MovementTouchID = -1;
                        }
                    }

                    if (Turning) {
                        if (touch.phase == TouchPhase.Moved) {
                            if (touch.fingerId == MovementTouchID) {

                                // Uses the per-frame deltaPosition; pitch is written positive
                                // here, which is why Tare reads it unnegated in this mode.
                                float rotationX = transform.localEulerAngles.y - (touch.deltaPosition.x) * TouchSensitivity.x;
                                rotationY += touch.deltaPosition.y * TouchSensitivity.y;

                                rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                                transform.localEulerAngles = new Vector3(rotationY, rotationX, 0);
                            }
                        }
                    }
                }
            }
        }

        // Normalises the combined input, caps its length at 1 and squares it for finer control
        // near zero: (0.5, 0, 0) becomes (0.25, 0, 0), while diagonal (1, 0, 1) becomes a unit
        // vector.
        if (Movement) {
            Move += MovementVector;

            if (Move != Vector3.zero) {
                float mag = Move.magnitude;

                Move /= mag;

                mag = Mathf.Min(1, mag);

                mag *= mag;

                Move *= mag;
            }

            // While ControlSystem reports a lock the motor receives zero input and the frame ends.
            if (ControlSystem.isLocked) {
                MovementVector = Vector3.zero;
                motor.inputMoveDirection = MovementVector;
                return;
            }

            // The local direction is turned into world space by this object's rotation and scaled
            // by MovementSensitivity after shaping, so its length can exceed 1.
            motor.inputMoveDirection = (transform.rotation * (Move * MovementSensitivity));
        }
    }

    /// <summary>
    /// Half-open test: left and top edges count as inside, right and bottom edges do not; a rect at
    /// x 10 with width 20 accepts 10 up to just under 30.
    /// </summary>
    private bool Within(Vector2 position, Rect Region) {
        if (position.x >= Region.x && position.x < (Region.x + Region.width)) {
            if (position.y >= Region.y && position.y < (Region.y + Region.height)) {
                return true;
            }
        }

        return false;
    }

    //Use this to "tare" the camera view
    public void Tare() {
        // Rebuilds rotationY from this transform's current x angle with the sign convention Update
        // uses for the mode, then brings it into the ±60 window.
        if (RedirectY) {
            rotationY = -transform.localEulerAngles.x;
        } else {
            rotationY = Mode == ControlMethod.Touchscreen2 ? transform.localEulerAngles.x : -transform.localEulerAngles.x;
        }

        // localEulerAngles.x comes back in 0 to 360: x 350 gives −350, plus 360 is 10 and kept; x
        // 90 gives −90, which no shift of 360 brings into range, so it becomes 60.
        if (rotationY > maximumY || rotationY < minimumY) {
            if (rotationY + 360f >= minimumY && rotationY + 360f <= maximumY) {
                rotationY += 360f;
            } else if (rotationY - 360 >= minimumY && rotationY - 360 <= maximumY) {
                rotationY -= 360f;
            } else {
                rotationY = maximumY;
            }
        }

        // Resetting the origin makes the next pointer-based delta start from zero.
        MovementTouchOrigin = Input.mousePosition;
    }

    void Start ()
    {
        // Make the rigid body not change rotation
        if (GetComponent<Rigidbody>()){
            // Frozen rotation stops physics from fighting the rotation Update writes.
            GetComponent<Rigidbody>().freezeRotation = true;
        }

        // Cached for ToggleFlight and Update's move input, both of which use the CharacterMotor on
        // this object.
        motor = GetComponent<CharacterMotor>();

        Active = true;

		// In MouseClick mode turning waits for a button press.
		if (Mode == ControlMethod.MouseClick) {
			Turning = false;
		}

        // Register first, then make this the active method. OnEnable also calls
        // ActiveControlMethod, and on the first enable it runs before Start.
        ControlSystem.RegisterControlMethod(this);
        ControlSystem.ActiveControlMethod(this);
	}

    void OnDestroy() {
        ControlSystem.UnregisterControlMethod(this);
    }

    void OnEnable() {
        ControlSystem.ActiveControlMethod(this);
    }

    /// <summary>
    /// The cursor is hidden only for AutoMouseCursor always; Active is set regardless.
    /// </summary>
    public void EnableMovement() {
        Debug.Log("Enabling Camera Movement");
        if (AutoMouseCursor == MouseCursorState.always) {
            Cursor.visible = false;
        }
        Active = true;
    }

    /// <summary>
    /// Stops the motor as Tab does, then clears Active.
    /// </summary>
    public void DisableMovement() {
        Debug.Log("Disabling Camera Movement...");
        if (AutoMouseCursor == MouseCursorState.always) {
            Cursor.visible = true;
        }

        CharacterMotor CM = GetComponent<CharacterMotor>();
        if (CM != null) {
            CM.SetVelocity(Vector3.zero);
            CM.inputMoveDirection =  Vector3.zero;
        }
        Active = false;
    }

    /// <summary>
    /// Draws nothing and leaves the regions unchanged while inactive or with Movement off.
    /// </summary>
    public void OnGUI() {
        if (!Active) {
            return;
        }

        if (!Movement) {
            return;
        }

        if (Mode == ControlMethod.Touchscreen2) {
            float Ratio = (float)Screen.width / Screen.height;

            // Screen.height / 6 is integer division before the float conversion. On 1920×1080:
            // Ratio ≈ 1.78, SquareSize 180, LineThickness 90, LineSmall 45, LongWidth 135,
            // LongLength 360.
            float SquareSize = Screen.height / 6;

            float LineThickness = (SquareSize / 2);
            float LineSmall = LineThickness / 2;

            float LongWidth = (SquareSize - LineSmall);

            float LongLength = SquareSize * 2;

            GUI.color = new Color(1, 1, 1, 0.5f);
            // The overlay sits 10 pixels in from the bottom-left, 360 tall and about 640 wide in
            // that example; widths are stretched by Ratio.
            ClipRegion = new Rect(10, Screen.height - ((SquareSize * 2) + 10), (SquareSize * 2) * Ratio, (SquareSize * 2));
            GUI.DrawTexture(ClipRegion, MoveOverlayTexture);

            // Cleared each GUI pass so overlay movement must be renewed by Update every frame.
            MovementVector = Vector3.zero;

            // Up and down share a column starting about 250 across and 160 wide in the example; up
            // begins at the overlay top (y 710) and down ends at its bottom edge, each 135 tall.
            UpRegion = new Rect(10f + (LongWidth * Ratio), Screen.height - (LongLength + 10f), (LineThickness * Ratio), LineThickness * 1.5f);
            DownRegion = new Rect(10f + (LongWidth * Ratio), Screen.height - (10f + (LineThickness * 1.5f)), (LineThickness * Ratio), LineThickness * 1.5f);

            // Left and right sit at the overlay's side edges, 240 wide and 90 tall at y 845 in the
            // example; right ends exactly at the overlay's right edge, about 650.
            LeftRegion = new Rect(10f, Screen.height - (((LongLength / 2) + LineSmall) + 10f), (LineThickness * Ratio) * 1.5f, LineThickness);
            RightRegion = new Rect(10f + (LongLength * Ratio) - ((LineThickness * Ratio) * 1.5f), Screen.height - (((LongLength / 2) + LineSmall) + 10f), (LineThickness * Ratio) * 1.5f, LineThickness);
        }
    }

    /// <summary>
    /// Looks for the motor on the main camera, then on this object, while the CharacterController
    /// is looked up on the main camera only; clears Movement, Turning and Active.
    /// </summary>
    public void DisableController() {
        CharacterMotor CM = Camera.main.GetComponent<CharacterMotor>();
        
        if (CM == null) {
            CM = gameObject.GetComponent<CharacterMotor>();
        }

        if (CM != null) {
            CM.SetVelocity(Vector3.zero);
            CM.enabled = false;
        }

        CharacterController CC = Camera.main.GetComponent<CharacterController>();

        if (CC != null) {
            CC.enabled = false;
        }

        Movement = false;
        Turning = false;
        Active = false;
    }

    /// <summary>
    /// Mirror of DisableController; Turning is restored only outside MouseClick mode, where a press
    /// controls it.
    /// </summary>
    public void EnableController() {
        CharacterMotor CM = Camera.main.GetComponent<CharacterMotor>();

        if (CM == null) {
            CM = gameObject.GetComponent<CharacterMotor>();
        }

        if (CM != null) {
            CM.enabled = true;
        }

        CharacterController CC = Camera.main.GetComponent<CharacterController>();

        if (CC != null) {
            CC.enabled = true;
        }

        Movement = true;
        if (Mode != ControlMethod.MouseClick) {
            Turning = true;
        }
        Active = true;
    }

    /// <summary>
    /// Resyncs pitch state after other code rotated the object.
    /// </summary>
    public void Sync() {
        Tare();
    }

    /// <summary>
    /// Borrows the main camera's transform to compute the look rotation, restores it, then routes
    /// the result through SetGlobalRotation so the RedirectY split applies.
    /// </summary>
    public void LookAt(Vector3 V) {
        // Store current rotation
        Quaternion QuatReset = Camera.main.transform.rotation;

        // Look at position
        Camera.main.transform.LookAt(V);

        // Store new rotation
        Quaternion QuatNew = Camera.main.transform.rotation;

        // Reset rotation back to normal in terms of base camera
        Camera.main.transform.rotation = QuatReset;

        // Set the rotation via other functions
        SetGlobalRotation(QuatNew);
    }

    /// <summary>
    /// Forwards to the static path, which acts on the instance found through Camera.main, not
    /// necessarily this one.
    /// </summary>
    public void SetRotation(Quaternion Q) {
        SetGlobalRotation(Q);
    }

    public GameObject GetObject() {
        return gameObject;
    }
}
