using UnityEngine;
using System.Collections.Generic;

// Sits on the scene's 2D canvas: keeps 2D objects (overlays) on the screen position
// of the 3D objects they belong to, and shows them only while those are active.
public class AR2DCanvas : MonoBehaviour {

    class Registration {
        public GameObject Target; // 3D object
        public GameObject Object2D; // Overlay or 2D object kept on the Target
        public Vector3 Offset;
        public bool Owned; // Overlay made by the canvas - goes with the registration
        public bool Hidden; // Hidden by the canvas while the Target is inactive
    };

    private static AR2DCanvas Instance;

    private List<Registration> Registrations = new List<Registration>();

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (ReferenceEquals(Instance, this))
        {
            Instance = null;
        }
    }

    // A 3D object registers: make an overlay for it on the canvas and hand it to its element
    public static void Register(GameObject Target, IAR2D Element)
    {
        if (Instance == null)
        {
            Debug.LogError("No AR2DCanvas to register " + Target.name + " on!");
            return;
        }

        GameObject Overlay = new GameObject("Overlay For " + Target.name);
        if (Overlay.GetComponent<RectTransform>() == null)
        {
            Overlay.AddComponent<RectTransform>();
        }
        Overlay.transform.SetParent(Instance.transform, false);

        Registration R = new Registration();
        R.Target = Target;
        R.Object2D = Overlay;
        R.Offset = Vector3.zero;
        R.Owned = true;

        Instance.Registrations.Add(R);
        Instance.Place(R);

        Element.SetOverlay(Overlay);
    }

    // Keep a 2D object on a 3D object
    public static void Register(GameObject Target, GameObject Object2D, Vector3 Offset)
    {
        if (Instance == null)
        {
            Debug.LogError("No AR2DCanvas to register " + Object2D.name + " on!");
            return;
        }

        Registration R = new Registration();
        R.Target = Target;
        R.Object2D = Object2D;
        R.Offset = Offset;
        R.Owned = false;

        Instance.Registrations.Add(R);
        Instance.Place(R);
    }

    // End the registrations of a 3D object, or the one of a 2D object (or of the 2D object holding it)
    public static void Unregister(GameObject Obj)
    {
        if (Instance == null || ReferenceEquals(Obj, null))
        {
            return;
        }

        Registration Holder = null;
        if (Obj != null)
        {
            Holder = Instance.FindHolder(Obj);
        }

        for (int i = Instance.Registrations.Count - 1; i >= 0; i--)
        {
            Registration R = Instance.Registrations[i];

            if (ReferenceEquals(R.Target, Obj) || R == Holder)
            {
                Instance.End(i);
            }
        }
    }

    // The 3D object of the overlay (or registered 2D object) that holds this 2D object
    public static GameObject GetParentFor(GameObject Object2D)
    {
        if (Instance == null || Object2D == null)
        {
            return null;
        }

        Registration R = Instance.FindHolder(Object2D);
        if (R == null)
        {
            return null;
        }

        return R.Target;
    }

    private Registration FindHolder(GameObject Object2D)
    {
        Transform T = Object2D.transform;

        while (T != null)
        {
            foreach (Registration R in Registrations)
            {
                if (ReferenceEquals(R.Object2D, T.gameObject))
                {
                    return R;
                }
            }

            T = T.parent;
        }

        return null;
    }

    private void End(int i)
    {
        Registration R = Registrations[i];
        Registrations.RemoveAt(i);

        if (R.Owned && R.Object2D != null)
        {
            Destroy(R.Object2D);
        }
    }

    // Put the 2D object on its 3D object's screen point, shown only while the 3D object is active
    private void Place(Registration R)
    {
        if (!R.Target.activeInHierarchy)
        {
            if (R.Object2D.activeSelf)
            {
                R.Object2D.SetActive(false);
                R.Hidden = true;
            }
            return;
        }

        Camera Cam = Camera.main;
        if (Cam != null)
        {
            Vector3 Point = Cam.WorldToScreenPoint(R.Target.transform.position);
            R.Object2D.transform.position = new Vector3(Point.x, Point.y, 0.0f) + R.Offset;
        }

        if (R.Hidden)
        {
            R.Hidden = false;
            R.Object2D.SetActive(true);
        }
    }

    void LateUpdate()
    {
        for (int i = Registrations.Count - 1; i >= 0; i--)
        {
            Registration R = Registrations[i];

            if (R.Target == null || R.Object2D == null) // Destroyed elsewhere
            {
                End(i);
                continue;
            }

            Place(R);
        }
    }
}
