/*
 * Chooses a scene object under the aim point or mouse and draws an IMGUI popup for it. The popup
 * shows the object's Identity name and description, its SharedVariable values, any
 * AdditionalUIData sections, and buttons for the actions an Interactor reports. In view mode,
 * Update casts a ray along this transform's forward axis and OnGUI draws a crosshair. In click
 * mode, Update casts from the mouse and separates hover, click and drag. OnGUI lays out the popup
 * and its submenu, and LateUpdate submits those rectangles to ControlSystem as deadzones, so
 * clicks on the popup don't reselect objects behind it on the next frame. While an interaction is
 * open the component registers with Escapable, and Escaped and EndInteraction tear that state
 * down.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.EventSystems;
using System.Xml.Serialization;

public class IndustrialUI : MonoBehaviour, EscapableAction
{

    /// <summary>
    /// view draws a crosshair and selects along the transform's forward ray; click selects with the
    /// mouse and draws the full popup.
    /// </summary>
    public enum UsageMode
    {
        view = 0,
        click = 1
    }

    public UsageMode Mode;

    /// <summary>
    /// Ray length in view mode. Click mode casts four times this far.
    /// </summary>
    public float Distance = 10.0f;
    /// <summary>
    /// Start sets this to 1.25 on screens reporting more than 150 dpi.
    /// </summary>
    public float ZoomLevel = 1.0f;

    public LayerMask ColliderLayer;

    public Texture2D Black;
    public Texture2D Crosshair, ActiveCrosshair, Pointer;

    private CameraAndMovement Cam;
    private float OriginalHeight;

    /// <summary>
    /// Fade timer for the hover popup. It is null when nothing is hovered, and Update drops it once
    /// it reaches its low state.
    /// </summary>
    private LinearTimer MouseHover;

    private GameObject Target = null;
    private Interactor Int;
    private bool Interacting = false;
    private Identity Ident = null;
    /// <summary>
    /// Last non-null Identity that was selected or hovered.
    /// </summary>
    private Identity OldIdent = null;

    /// <summary>
    /// Tmr fades with the presence of a target; OptionFade fades with the interaction options.
    /// </summary>
    private LinearTimer Tmr;
    private LinearTimer OptionFade;

    private AdditionalUIData[] AdditionalData;

    private SharedVariable[] HoverProperties;

    /// <summary>
    /// World point the popup is anchored to while Interacting, projected to the screen in OnGUI.
    /// </summary>
    private Vector3 LockPosition = new Vector3(0, 0, 0);

    public GUISkin Skin;
    public GUISkin HighResSkin;

    List<int> Taps = new List<int>();

    /// <summary>
    /// Index of the interaction button whose submenu is open, or -1 for none. OnGUI uses it to
    /// align the submenu vertically and to re-run that interaction when a sub item is picked.
    /// </summary>
    private int ActiveInteraction = -1;

    public void Select(GameObject GO)
    {
        InteractWith(GO);
    }

    /// <summary>
    /// Static route for other scripts; it needs an IndustrialUI on the main camera.
    /// </summary>
    public static void Interact(GameObject G)
    {
        IndustrialUI UI = Camera.main.GetComponent<IndustrialUI>();
        UI.InteractWith(G);
    }

    public GameObject GetSelection()
    {
        if (Ident != null)
        {
            return Ident.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Opens the interaction popup for G without a raycast. If an interaction is already open, the
    /// escapable is removed first so it isn't registered twice. Sections from the previous target
    /// are cancelled before the new target's sections are activated. Afterwards the camera is
    /// briefly pointed at the target to record DestinationRot with its roll zeroed, and then
    /// restored to OriginRot.
    /// </summary>
    public void InteractWith(GameObject G)
    {
        Debug.Log("Interacting With " + G.name);

        if (Interacting)
        {
            Escapable.RemoveEscapable(this);
        }

        Target = G;
        Int = new Interactor(Target);
        LockPosition = G.transform.position;
        Ident = Target.GetComponent<Identity>();

        // Without an Identity no popup can be drawn, so the Interactor is dropped as well.
        if (Ident == null)
        {
            Int = null;
            Ident = null;
        }
        else
        {
            OldIdent = Ident;
        }

        HoverProperties = Ident != null ? Ident.gameObject.GetComponents<SharedVariable>() : null;

        if (AdditionalData != null)
        {
            foreach (AdditionalUIData adUI in AdditionalData)
            {
                adUI.Cancel();
            }
        }

        AdditionalData = Ident != null ? Ident.gameObject.GetComponents<AdditionalUIData>() : null;

        if (AdditionalData != null)
        {
            foreach (AdditionalUIData data in AdditionalData)
            {
                data.Activate();
            }
        }

        Interacting = true;

        Escapable.AddEscapable(this);

        // Creates the timer here if Start has not run yet, so Upwards has an object to act on.
        if (Tmr == null)
        {
            Tmr = new LinearTimer(.5f);
            Tmr.Start();
        }

        Tmr.Upwards();
        OptionFade.Upwards();
        if (MouseHover != null)
        {
            MouseHover.Downwards();
        }


        OriginRot = Camera.main.transform.rotation;
        Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);

        DestinationRot = Camera.main.transform.rotation;
        Vector3 Euler = DestinationRot.eulerAngles;
        // Zeroing the z Euler angle removes roll from the look-at rotation. For example, (10, 45,
        // 3) becomes (10, 45, 0).
        Vector3 NewEuler = new Vector3(Euler.x, Euler.y, 0);

        DestinationRot = Quaternion.Euler(NewEuler);

        Camera.main.transform.rotation = OriginRot;
    }

    // Use this for initialization
    void Start()
    {
        Tmr = new LinearTimer(0.5f);
        OptionFade = new LinearTimer(0.5f);
        Cam = Camera.main.GetComponent<CameraAndMovement>();
        if (Cam == null && Camera.main.transform.parent != null)
        {
            Cam = Camera.main.transform.parent.GetComponent<CameraAndMovement>();
        }

        if (Screen.dpi > 150)
            ZoomLevel = 1.25f;
    }

    private void OnGUI()
    {

        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        Matrix4x4 Old = GUI.matrix;
        bool Blockout = false;

        // In view mode, a target offering at least one interaction gets the larger 40-pixel active
        // crosshair in place of the 30-pixel one. While a UI lock is held, neither crosshair is
        // drawn.
        if (Mode == UsageMode.view)
        {
            if (Int != null)
            {
                if (!ControlSystem.isUIActive())
                {
                    Int.GetInteractions(Target);
                    if (Int.Interactions.Count >= 1)
                    {
                        GUI.DrawTexture(new Rect(Screen.width / 2 - 20, Screen.height / 2 - 20, 40, 40), ActiveCrosshair);
                        Blockout = true;
                    }
                }
                else
                    Blockout = true;
            }

            if (!Blockout)
            {
                if (Crosshair != null)
                    GUI.DrawTexture(new Rect(Screen.width / 2 - 15, Screen.height / 2 - 15, 30, 30), Crosshair);
            }
        }
        else
        {
            // The popup is drawn while hovering (MouseHover alive) or after a click (Interacting),
            // and only when an Identity is known.
            if (MouseHover != null || Interacting)
            {
                if (Ident != null)
                {

                    // A hover popup follows the mouse; an open interaction stays pinned at
                    // LockPosition's screen position.
                    Vector3 ScreenPos = Input.mousePosition;
                    if (Interacting)
                    {
                        ScreenPos = Camera.main.WorldToScreenPoint(LockPosition);
                    }

                    GUIStyle PopupStyle = GUI.skin.GetStyle("PopupLabel");
                    GUIStyle ButtonStyle = GUI.skin.GetStyle("BubbleButton");

                    Vector2 S = GUI.skin.GetStyle("PopupTag").CalcSize(new GUIContent(Ident.Name));
                    Vector2 S2 = PopupStyle.CalcSize(new GUIContent(Ident.Description));

                    // Panel width is the widest of the name, the description and every property
                    // line. Height is 60, plus 12 per property, plus each section's TotalHeight,
                    // plus one button row per interaction and one for Cancel, plus 10. For
                    // example, 2 properties and 3 interactions with 20-pixel buttons give
                    // 60+24+80+10 = 174.
                    float W = Mathf.Max(S.x, S2.x);

                    float H = 60;

                    if (HoverProperties != null)
                    {
                        H += 12 * HoverProperties.Length;

                        for (int a = 0; a < HoverProperties.Length; a++)
                        {
                            float W2 = PopupStyle.CalcSize(new GUIContent(HoverProperties[a].Name + " = " + HoverProperties[a].AsString())).x;

                            if (W2 > W)
                                W = W2;
                        }
                    }

                    if (AdditionalData != null)
                    {
                        foreach(AdditionalUIData adUI in AdditionalData)
                        {
                            H += adUI.TotalHeight();
                        }
                    }

                    if (Interacting)
                    {
                        H += (Int.Interactions.Count + 1) * ButtonStyle.fixedHeight;
                        H += 10;
                    }


                    GUI.color = new Color(1, 1, 1, 0.85f);

                    // A negative z from WorldToScreenPoint means the anchor is behind the camera,
                    // so nothing is drawn.
                    if (ScreenPos.z < 0) //We are behind us apparently
                        return;

                    // Screen coordinates count y from the bottom, while GUI rectangles count it
                    // from the top.
                    ScreenPos = new Vector3(ScreenPos.x, Screen.height - ScreenPos.y, 0);

                    ScaleDetails Det = UIScaling.Scale(ScreenPos.x, ScreenPos.y);

                    // Alpha follows the hover timer. When hovering only, it is Percentage × 0.5.
                    // When interacting, it goes from 0.5 up to 0.85 as the hover fade falls.
                    if (MouseHover != null)
                    {
                        if (Interacting)
                        {
                            GUI.color = new Color(1, 1, 1, Mathf.Lerp(0.5f, 0.85f, 1.0f - MouseHover.Percentage));
                        }
                        else
                            GUI.color = new Color(1, 1, 1, MouseHover.Percentage * 0.5f);
                    }

                    PopupRect = new Rect(ScreenPos.x, ScreenPos.y, W + Det.Offset(24), H);

                    GUI.Box(PopupRect, string.Empty, GUI.skin.GetStyle("Popup"));

                    GUI.Label(new Rect(ScreenPos.x + Det.Offset(12), ScreenPos.y + Det.Offset(10), S.x + 20, 30), Ident.Name, GUI.skin.GetStyle("PopupTag"));

                    GUI.Label(new Rect(ScreenPos.x + Det.Offset(12), ScreenPos.y + 25, S2.x + 20, 30), Ident.Description, PopupStyle);

                    // Running y offset below the name and description rows, advanced by each row
                    // that is drawn.
                    float Height = 55;

                    if (HoverProperties != null)
                    {
                        if (MouseHover != null)
                        {
                            if (Interacting)
                            {
                                GUI.color = new Color(1, 0.5f, 0.5f, Mathf.Lerp(0.6f, 0.85f, 1.0f - MouseHover.Percentage));
                            }
                            else
                                GUI.color = new Color(1, 0.5f, 0.5f, MouseHover.Percentage * 0.6f);
                        }
                        else
                        {
                            GUI.color = new Color(1, 0.5f, 0.5f, 0.85f);
                        }

                        for (int a = 0; a < HoverProperties.Length; a++)
                        {
                            if (GUI.Button(new Rect(ScreenPos.x + 12, ScreenPos.y + Height, W + 20, 15), HoverProperties[a].Name + " = " + HoverProperties[a].AsString(), PopupStyle))
                            {

                            }

                            Height += 12;
                        }
                    }

                    if (Interacting)
                    {
                        if (AdditionalData != null)
                        {
                            foreach (AdditionalUIData adUI in AdditionalData)
                            {
                                // The group clips each section to its TotalHeight and gives it
                                // local coordinates. DrawIt returns the height it used.
                                GUI.BeginGroup(new Rect(PopupRect.x, ScreenPos.y + Height, PopupRect.width, adUI.TotalHeight()));
                                Height += adUI.DrawIt(PopupStyle);
                                GUI.EndGroup();
                            }
                        }

                        Height += 10;

                        if (MouseHover != null)
                        {
                            if (Interacting)
                            {
                                GUI.color = new Color(1, 1, 1, Mathf.Lerp(0.6f, 0.85f, 1.0f - MouseHover.Percentage));
                            }
                            else
                                GUI.color = new Color(1, 1, 1, MouseHover.Percentage * 0.6f);
                        }
                        else
                        {
                            GUI.color = new Color(1, 1, 1, 0.85f);
                        }

                        for (int a = 0; a < Int.Interactions.Count; a++)
                        {
                            // Records the vertical centre of the active button so the submenu
                            // opens level with it.
                            if (a == ActiveInteraction)
                            {
                                PopupY = ScreenPos.y + Height + ButtonStyle.fixedHeight / 2.0f;
                            }

                            // Clicking runs the interaction. If it produces no sub items the popup
                            // closes; otherwise this index is remembered so the submenu opens next
                            // to the button.
                            if (GUI.Button(new Rect(ScreenPos.x + 5, ScreenPos.y + Height, W + 20, ButtonStyle.fixedHeight), Int.Interactions[a], ButtonStyle))
                            {
                                Int.Interact(Int.Interactions[a]);

                                if (Int.Subs.Count == 0)
                                {

                                    ActiveInteraction = -1;
                                    EndInteraction();
                                }
                                else
                                    ActiveInteraction = a;
                            }
                            Height += ButtonStyle.fixedHeight;
                        }

                        if (GUI.Button(new Rect(ScreenPos.x + 5, ScreenPos.y + Height, W + 20, ButtonStyle.fixedHeight), "Cancel / Close", ButtonStyle))
                        {
                            ActiveInteraction = -1;
                            EndInteraction();
                        }

                        if (Int.Subs.Count > 0)
                        {
                            // The submenu overlaps the popup's right edge by 25 pixels. If the
                            // popup already reaches past the screen width, it is mirrored to the
                            // left side.
                            Rect SubBox = new Rect(PopupRect.x + PopupRect.width - 25, PopupY, PopupRect.width, (Int.Subs.Count + 1) * ButtonStyle.fixedHeight);

                            if (PopupRect.x + PopupRect.width > Screen.width)
                            {
                                SubBox = new Rect(PopupRect.x - PopupRect.width + 25, PopupY, PopupRect.width, (Int.Subs.Count + 1) * ButtonStyle.fixedHeight);
                            }

                            SubMenuRect = SubBox;

                            GUI.matrix = Old;

                            Det = UIScaling.Scale(SubBox.x, SubBox.y);

                            GUI.Box(SubBox, string.Empty, GUI.skin.GetStyle("Popup"));

                            float Y = SubBox.y + ButtonStyle.fixedHeight / 2.0f;

                            for (int a = 0; a < Int.Subs.Count; a++)
                            {
                                if (GUI.Button(new Rect(SubBox.x + 4, Y, SubBox.width - 4, ButtonStyle.fixedHeight), Int.Subs[a].Name, ButtonStyle))
                                {
                                    // Choosing a sub item stores its index, then re-runs the
                                    // parent interaction, which reads ActiveSubItem. The popup
                                    // closes when no sub items remain.
                                    Int.ActiveSubItem = a;
                                    Int.Interact(Int.Interactions[ActiveInteraction]);

                                    if (Int.Subs.Count == 0)
                                        EndInteraction();
                                }

                                Y += ButtonStyle.fixedHeight;
                            }
                        }
                    }

                    GUI.color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// In click mode the target is released and faded out. In view mode the target is kept, because
    /// the aim ray still selects it each frame.
    /// </summary>
    private void EndInteraction()
    {
        Interacting = false;
        Escapable.RemoveEscapable(this);
        OptionFade.Downwards();

        Taps.Clear();

        if (Mode == UsageMode.click)
        {
            Target = null;
            Tmr.Downwards();
        }
    }

    /// <summary>
    /// Advances the timers, then works out the selection for this frame. Lock records whether the
    /// current selection survives; if it is still false at the end, all target and interaction
    /// state is cleared.
    /// </summary>
    private void Update()
    {
        Tmr.Update();
        OptionFade.Update();

        if (MouseHover != null)
        {
            MouseHover.Update();
            if (MouseHover.State == Timer.TimerState.low)
            {
                MouseHover = null;
            }
        }


        bool Lock = false;

        if (Mode == UsageMode.view)
        {
            RaycastHit RHit = new RaycastHit();

            // When the ray hits a new object, its Interactor is rebuilt and the Identity returned
            // by Follow() is used. An object with no interactions and no Identity is dropped.
            if (Physics.Raycast(this.transform.position, this.transform.forward, out RHit, Distance, ColliderLayer))
            {
                Lock = true;
                if (RHit.transform.gameObject != Target)
                {
                    Target = RHit.transform.gameObject;
                    Int = new Interactor(Target);
                    if (Int.Interactions.Count == 0)
                    {
                        Ident = Target.GetComponent<Identity>();

                        if (Ident == null)
                        {
                            Int = null;
                            Target = null;
                            Ident = null;
                            Tmr.Downwards();
                        }
                        else
                        {
                            Ident = Ident.Follow();
                            OldIdent = Ident;
                            Tmr.Upwards();
                        }
                    }
                    else if (Target != null)
                    {
                        Ident = Target.GetComponent<Identity>();
                        if (Ident != null)
                        {
                            Ident = Ident.Follow();
                            OldIdent = Ident;
                            Tmr.Upwards();
                        }
                        else
                            Tmr.Downwards();
                    }
                }

                // The left mouse button or E opens the options for the aimed target, unless a UI
                // lock is held.
                if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E))
                {
                    if (!ControlSystem.isUIActive())
                    {
                        Interacting = true;

                        if (Ident != null)
                        {
                            LockPosition = Ident.transform.position;
                            Escapable.AddEscapable(this);
                            OptionFade.Upwards();
                        }

                        if (AdditionalData != null)
                        {
                            foreach (AdditionalUIData adUI in AdditionalData)
                            {
                                adUI.Cancel();
                            }
                            AdditionalData = null;
                        }

                        AdditionalData = Ident != null ? Ident.gameObject.GetComponents<AdditionalUIData>() : null;

                        if (AdditionalData != null)
                        {
                            foreach (AdditionalUIData data in AdditionalData)
                            {
                                data.Activate();
                            }
                        }
                    }
                }
            }
        }
        else if (ControlSystem.BlockoutTest(Input.mousePosition))
        {
            //This throws off interaction with the window and other options, so if it's blocked out, don't do anything with it

            RaycastHit RHit = new RaycastHit();

            Ray R = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(R, out RHit, Distance * 4, ColliderLayer))
            {

                // The press position is stored so the release can tell a click from a drag.
                if (Input.GetMouseButtonDown(0))
                {
                    InitialClickPoint = Input.mousePosition;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    // The release counts as a click if the mouse moved less than dpi/10 pixels.
                    // The threshold falls back to 2 pixels when dpi is reported as 10 or below
                    // (Unity reports 0 when it is unknown). For example, at 326 dpi the limit is
                    // 32.6 pixels.
                    float SensitivityVal = 2;

                    if (UnityEngine.Screen.dpi > 10)
                        SensitivityVal = UnityEngine.Screen.dpi / 10.0f;

                    if ((InitialClickPoint - Input.mousePosition).magnitude < SensitivityVal)
                    {
                        if (Interacting)
                        {
                            Escapable.RemoveEscapable(this);
                        }

                        // A click replaces the previous selection completely: target, Interactor,
                        // Identity, properties and additional sections. The popup then pins to the
                        // exact hit point.
                        Target = RHit.transform.gameObject;
                        Int = new Interactor(Target);

                        Lock = true;

                        Ident = Target.GetComponent<Identity>();

                        if (Ident == null)
                        {

                            Debug.Log("No Identity Component Found!");

                            Int = null;
                            Ident = null;
                        }
                        else
                        {
                            Ident = Ident.Follow();
                            OldIdent = Ident;
                        }


                        if (Ident != null)
                        {
                            HoverProperties = Ident.gameObject.GetComponents<SharedVariable>();
                            if (HoverProperties != null)
                                if (HoverProperties.Length == 0)
                                    HoverProperties = null;
                        }
                        else
                            HoverProperties = null;



                        Interacting = true;


                        LockPosition = RHit.point;
                        Escapable.AddEscapable(this);

                        if (AdditionalData != null)
                        {
                            foreach (AdditionalUIData adUI in AdditionalData)
                            {
                                adUI.Cancel();
                            }
                            AdditionalData = null;
                        }

                        try
                        {
                            AdditionalData = Ident.gameObject.GetComponents<AdditionalUIData>();
                            if (AdditionalData != null)
                            {
                                foreach (AdditionalUIData data in AdditionalData)
                                {
                                    data.Activate();
                                }
                            }
                        }
                        catch (Exception E)
                        {
                            Debug.Log(E.Message);
                        }

                        if (Tmr == null)
                        {
                            Tmr = new LinearTimer(.5f);
                            Tmr.Start();
                        }

                        Tmr.Upwards();
                        OptionFade.Upwards();
                        if (MouseHover != null)
                            MouseHover.Downwards();


                        if (Target == null)
                        {
                            Debug.Log("TARGET IS NULL");
                        }

                        OriginRot = Camera.main.transform.rotation;

                        try
                        {
                            Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
                        }
                        catch (Exception E)
                        {
                            Debug.Log("WTF.... " + E.Message);
                        }

                        DestinationRot = Camera.main.transform.rotation;
                        Vector3 Euler = DestinationRot.eulerAngles;
                        Vector3 NewEuler = new Vector3(Euler.x, Euler.y, 0);

                        DestinationRot = Quaternion.Euler(NewEuler);

                        Camera.main.transform.rotation = OriginRot;

                        // Returning here skips the MouseHover fade at the end of Update, so a
                        // popup opened this frame is not faded out.
                        return;
                    }
                }
                else
                {
                    if (RHit.transform.gameObject != null && !Interacting)
                    {
                        // Hover updates the popup only while the button is up, or always under
                        // touch controls. During a drag only Target is tracked.
                        if (!Input.GetMouseButton(0) || Cam.UsingTouchControls)
                        {
                            Target = RHit.transform.gameObject;

                            Ident = Target.GetComponent<Identity>();

                            if (Ident == null)
                            {
                                Int = null;
                                Ident = null;
                            }
                            else
                            {
                                Ident = Ident.Follow();
                            }


                            if (Ident != null)
                            {
                                HoverProperties = Ident.gameObject.GetComponents<SharedVariable>();
                                if (HoverProperties != null)
                                    if (HoverProperties.Length == 0)
                                        HoverProperties = null;
                            }
                            else
                                HoverProperties = null;


                            // The hover timer is created on first hover and reversed upwards on
                            // later frames.
                            if (MouseHover == null)
                            {
                                MouseHover = new LinearTimer(0.3f);
                                MouseHover.Start();
                            }
                            else
                                MouseHover.Upwards();
                        }
                        else
                        {
                            Target = RHit.transform.gameObject;
                        }
                    }
                    else if (!Interacting)
                    {
                        Tmr.Downwards();

                        if (MouseHover != null)
                            MouseHover.Downwards();
                    }
                    else
                        Lock = true;

                    // The hover path returns before the end of Update, so the closing
                    // MouseHover.Downwards never cancels the Upwards call made above.
                    return;
                }
            }
            else if (Interacting)
            {
                // A ray that misses keeps an open interaction, or a target that is already set,
                // locked in place.
                Lock = true;
            }

            if (Target != null)
                Lock = true;
        }
        else
        {
            // With the mouse over a deadzone, a hover selection is dropped and faded, while an
            // open interaction stays.
            if (!Interacting)
            {
                Target = null;

                if (MouseHover != null)
                    MouseHover.Downwards();

                Tmr.Downwards();
            }
            else
                Lock = true;
        }

        if (!Lock)
        {
            if (Interacting)
            {
                Interacting = false;
                Escapable.RemoveEscapable(this);
            }
            Target = null;

            Int = null;
            Ident = null;
            Tmr.Downwards();
            OptionFade.Downwards();
        }

        // Fades the hover popup on every frame that did not return through the hover path.
        if (MouseHover != null)
        {
            MouseHover.Downwards();
        }
    }

    /// <summary>
    /// Escapable callback. It closes an open interaction, cancels its sections and clears the
    /// selection.
    /// </summary>
    public void Escaped()
    {
        if (Interacting)
        {
            Interacting = false;
            Escapable.RemoveEscapable(this);

            if (AdditionalData != null)
            {
                foreach (AdditionalUIData adUI in AdditionalData)
                {
                    adUI.Cancel();
                }
                AdditionalData = null;
            }

            Target = null;
            Ident = null;
            Int = null;
            Tmr.Downwards();
            OptionFade.Downwards();
        }
    }

    /// <summary>
    /// Converts the popup rectangle, stored in GUI coordinates with y measured from the top, into
    /// screen coordinates. Width and height are scaled and y is flipped. For example, y 100 and
    /// height 174 on a 768-pixel screen at scale 1 give y = 768 − 274 = 494. The result is
    /// submitted as a deadzone for the next frame, and the submenu is submitted too when it has
    /// items.
    /// </summary>
    private void LateUpdate()
    {
        if (Interacting)
        {
            ScaleDetails Det = UIScaling.ScaleDetail();
            Rect Scaled = PopupRect;
            Scaled.height = Scaled.height * Det.Scaling;
            Scaled.width = Scaled.width * Det.Scaling;
            Scaled.y = Screen.height - (Scaled.y + Scaled.height);

            ControlSystem.BlockoutRect(Scaled);

            if (Int != null && Int.Subs.Count != 0)
            {
                Scaled = SubMenuRect;
                Scaled.height = Scaled.height * Det.Scaling;
                Scaled.width = Scaled.width * Det.Scaling;
                Scaled.y = Screen.height - (Scaled.y + Scaled.height);

                ControlSystem.BlockoutRect(Scaled);
            }

        }
    }

    /// <summary>
    /// Mouse position at the last left-button press.
    /// </summary>
    Vector3 InitialClickPoint;

    /// <summary>
    /// Camera rotation before the look-at, and the look-at rotation with roll removed.
    /// </summary>
    Quaternion OriginRot;
    Quaternion DestinationRot;

    /// <summary>
    /// Rectangles last drawn by OnGUI, in GUI coordinates, read by LateUpdate to build deadzones.
    /// </summary>
    Rect PopupRect;
    Rect SubMenuRect;

    /// <summary>
    /// Vertical centre of the active interaction button, used as the submenu's top edge.
    /// </summary>
    float PopupY;
}
