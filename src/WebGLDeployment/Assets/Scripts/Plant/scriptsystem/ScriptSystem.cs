/*
 * Plays an XML script whose element names are step class names. Each element becomes an instance
 * of that class, its attributes are copied onto matching public members, and the step is started.
 * NextSteps starts steps in document order until one is still blocking. Update ticks every active
 * step each frame, retires finished ones and calls NextSteps again once none blocks. A step whose
 * AllowChildren returns true has its child elements played next, and EndPersistent is called on it
 * when they run out. At the end StopPlaying resets and cleans up completed steps and returns the
 * camera.
 */
using UnityEngine;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

/// <summary>
/// Base class for steps. Blocking holds back later steps while true. Persistent keeps a step in
/// Active even after it completes.
/// </summary>
public class ScriptStep
{
    public ScriptSystem Parent;
    public bool Complete = false;
    public bool Blocking = false;
    public bool Persistent = false;

    public virtual void Begin()
    {
    }
    public virtual void EndPersistent()
    {
        Persistent = false;
    }
    public virtual bool AllowChildren()
    {
        return true;
    }
    public virtual void Reset()
    {
    }
    public virtual void Skip()
    {
    }
    public virtual void Cleanup()
    {
    }
    public virtual void OnUpdate()
    {
    }
    public virtual void OnGUI()
    {
    }
    public virtual void MovedOn()
    {
    }

    /// <summary>
    /// Clearing Blocking lets the script continue on the next Update.
    /// </summary>
    protected void Finished()
    {
        Complete = true;
        Blocking = false;
    }
}

public class ScriptSystem : MonoBehaviour
{
    /// <summary>
    /// Tells StopPlaying what to do with the camera: walkback moves it back with MoveTo, restore
    /// snaps it to the pose saved at start, and leave keeps it in place.
    /// </summary>
    public enum CameraOnFinish : int
    {
        walkback,
        restore,
        leave
    }

    public string ScriptName = string.Empty;
    public string Folder = string.Empty;
    public bool ResetWhenDone = true;
    public bool AutoContinue = true;
    public bool Playing;
    public CameraOnFinish CameraReturn = CameraOnFinish.restore;
    public string CurrentComment = string.Empty;
    public bool RemoteControls;
    public bool CameraControl = true;
    public bool CleanupAtEnd = true;
    public string NextMessage = "Press 'Space' to Continue or 'Backspace' to Repeat";
    /// <summary>
    /// When true, an empty block element is appended to each step list and is instantiated like any
    /// other element.
    /// </summary>
    private bool BlockAtEnd = true;    

    private GameObject CameraOrigin;

    /// <summary>
    /// Active holds running or persistent steps. Complete keeps retired steps in start order for
    /// Reset and Cleanup. Parents is a stack of steps whose children are playing.
    /// </summary>
    public List<ScriptStep> Active = new List<ScriptStep>();
    private List<ScriptStep> Complete = new List<ScriptStep>();
    private List<ScriptStep> Parents = new List<ScriptStep>();
    public bool NoSkip;
    public ScriptSystemUI SSUI;

    /// <summary>
    /// Adds a ScriptSystem to Host, the main camera by default. PlayPending defers the start to its
    /// first Update, and Target is searched first by GetObjectByName.
    /// </summary>
    public static ScriptSystem RunScript(string ScriptName, string FolderName, GameObject Host, GameObject Target)
    {
        if (FolderName == null)
        {
            FolderName = string.Empty;
        }
        if (Host == null)
        {
            Host = Camera.main.gameObject;
        }
        ScriptSystem SS = Host.AddComponent<ScriptSystem>();
        SS.FocusedObject = Target;

        SS.ScriptName = ScriptName;
        SS.Folder = FolderName;
        SS.PlayPending = true;
        SS.Playing = true;

        return SS;
    }

    public static ScriptSystem RunScript(string ScriptContent)
    {
        GameObject Host = Camera.main.gameObject;

        ScriptSystem SS = Host.AddComponent<ScriptSystem>();
        SS.FocusedObject = null;
        // The leading asterisk tells LoadInstructions that the rest is XML text.
        SS.ScriptName = "*" + ScriptContent;
        SS.Folder = string.Empty;
        SS.PlayPending = true;
        SS.Playing = true;

        return SS;
    }

    /// <summary>
    /// Plays Node's children as their own script. Because StepList is already set, LoadInstructions
    /// never runs: no file is loaded, no camera lock is taken, and the camera is left in place at
    /// the end.
    /// </summary>
    public static ScriptSystem RunSubscript(XmlNode Node, ScriptSystem Parent)
    {
        GameObject Host = Camera.main.gameObject;

        ScriptSystem SS = Host.AddComponent<ScriptSystem>();
        SS.FocusedObject = null;

        // The block element is appended to Node itself, so it becomes part of the caller's
        // document.
        if (SS.BlockAtEnd)
            Node.AppendChild(Node.OwnerDocument.CreateElement("block"));
        SS.StepList = Node.ChildNodes;
        SS.PlayPending = true;
        SS.Playing = true;

        SS.AutoContinue = Parent.AutoContinue;
        SS.CameraReturn = CameraOnFinish.leave;
        SS.CameraControl = Parent.CameraControl;
        SS.RemoteControls = Parent.RemoteControls;

        return SS;
    }

    public void SkipAhead()
    {
        Next();
    }

    /// <summary>
    /// A string store that steps share through Parent; setting an existing name overwrites its
    /// value.
    /// </summary>
    public void SetValue(string Name, string Value)
    {
        if (Data.ContainsKey(Name))
        {
            Data[Name] = Value;
        }
        else
        {
            Data.Add(Name, Value);
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for a name that was never set.
    /// </summary>
    public string GetValue(string Name)
    {
        return Data[Name];
    }

    private void Update()
    {
        if (PlayPending)
        {
            PlayPending = false;
            StartPlaying();
        }

        if (Playing)
        {
            int Blockers = 0;
            int Total = 0;

            for (int i = 0; i < Active.Count; i++)
            {
                Active[i].OnUpdate();

                // A step's OnUpdate may shrink Active, for example by calling Next or Stop through
                // Parent, so the index is checked again before use.
                if (i > Active.Count - 1)
                {
                    continue;
                }

                // i is stepped back so the step that shifted into slot i is not skipped.
                if (Active[i].Complete && !Active[i].Persistent)
                {
                    Complete.Add(Active[i]);
                    Active[i].MovedOn();
                    Active.RemoveAt(i);
                    i--;
                }
                else
                {
                    if (!Active[i].Persistent)
                    {
                        Total++;
                    }

                    if (Active[i].Blocking)
                    {
                        Blockers++;
                    }
                }
            }

            if (Blockers == 0)
            {
                NextSteps();
            }
        }
    }

    public void Replay()
    {
        Debug.Log("Replay Not Implemented Yet");
    }

    /// <summary>
    /// Skips and retires every active step, persistent ones included, so the next Update finds no
    /// blocker and advances.
    /// </summary>
    public void Next()
    {
        for (int i = 0; i < Active.Count; i++)
        {
            Active[i].Skip();
            Active[i].MovedOn();
            Complete.Add(Active[i]);
        }

        Active.Clear();
    }

    /// <summary>
    /// Skipped steps are not moved to Complete, so Reset and Cleanup reach only steps retired
    /// earlier.
    /// </summary>
    public void Stop()
    {
        for (int i = 0; i < Active.Count; i++)
        {
            Active[i].Skip();
        }

        StopPlaying();
    }

    private void Start()
    {
        SSUI = DataCore.GetCore().GetComponent<ScriptSystemUI>();
    }

    private void OnGUI()
    {
        if(SSUI != null)
        {
            GUI.skin = SSUI.Skin;
        }
        
        float Total = 0;
        for (int i = 0; i < Active.Count; i++)
        {
            Active[i].OnGUI();

            if (!Active[i].Persistent)
            {
                Total++;
            }
        }

        if (CurrentComment != string.Empty)
        {
            // The comment strip is 30 pixels high, 10 pixels in from each side and 40 from the
            // bottom.
            GUI.Box(new Rect(10, Screen.height - 40, Screen.width - 20, 30), CurrentComment);
        }
    }

    public void StartPlaying()
    {
        Playing = true;
        ActiveStep = 0;

        if (CameraOrigin == null)
        {
            CameraOrigin = new GameObject("CameraOrigin");
        }

        CameraOrigin.transform.position = Camera.main.transform.position;
        CameraOrigin.transform.rotation = Camera.main.transform.rotation;

        if (StepList == null)
        {
            LoadInstructions();
        }

        // An empty list gives a null node, because the XmlNodeList indexer returns null when out
        // of range; NextSteps then stops play.
        CurrentNode = StepList != null ? StepList[0] : null;
        NextSteps();
    }

    public GameObject FocusedObject;

    private bool PlayPending;

    private void StopPlaying()
    {
        Playing = false;
        CurrentComment = string.Empty;

        // Completed steps are reset and cleaned up newest first.
        if (ResetWhenDone)
        {
            Reset();
        }

        if (CleanupAtEnd)
        for (int i = Complete.Count - 1; i >= 0; i--)
        {
            Complete[i].Cleanup();
        }

        if (CameraControl)
        {
            if (CameraReturn == CameraOnFinish.walkback)
            {
                MoveTo MT = Camera.main.GetComponent<MoveTo>();

                if (MT == null)
                {
                    MT = Camera.main.gameObject.AddComponent<MoveTo>();
                }

                MT.Target = CameraOrigin.transform;
                MT.enabled = true;
                // Clearing the reference keeps the final Destroy from removing the transform
                // MoveTo is heading for.
                CameraOrigin = null;
            }

            if (CameraReturn == CameraOnFinish.restore)
            {
                Camera.main.transform.position = CameraOrigin.transform.position;
                Camera.main.transform.rotation = CameraOrigin.transform.rotation;
            }

            Debug.Log("Unlocking Camera Control...");
            ControlSystem.UnlockControl(gameObject);

            if (Camera.main.GetComponent<Animation>() != null)
            {
                Camera.main.GetComponent<Animation>().Stop();
            }
        }

        Object.Destroy(CameraOrigin);
    }

    private void Reset()
    {
        for (int i = Complete.Count - 1; i >= 0; i--)
        {
            Complete[i].Reset();
        }
    }

    /// <summary>
    /// Takes the first node of the document as the script root. Camera control is locked only if
    /// CameraControl is still set after options are read.
    /// </summary>
    private void LoadInstructions()
    {
        bool InLine = false;

        if (ScriptName != string.Empty && ScriptName[0] == '*')
        {
            XmlDocument XDoc = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities.
            XDoc.XmlResolver = null;
            XDoc.LoadXml(ScriptName.Substring(1));
            if (BlockAtEnd)
                XDoc.ChildNodes[0].AppendChild(XDoc.CreateElement("block"));

            StepList = XDoc.ChildNodes[0].ChildNodes;
            InLine = true;
        }

        if (!InLine)
        {
            string Fixed = ScriptName;

            if (Folder != string.Empty)
            {
                Fixed = Folder + "/" + ScriptName;
            }

            // The path is relative to a Resources folder and has no extension. On failure StepList
            // stays null and play ends in NextSteps.
            TextAsset TA = (TextAsset)Resources.Load(Fixed, typeof(TextAsset));

            if (TA == null)
            {
                Debug.LogError("Unable To Load Instruction File '" + Fixed + "'");
                return;
            }

            XmlDocument XDoc = new XmlDocument();
            XDoc.XmlResolver = null;
            XDoc.LoadXml(TA.text);

            if (BlockAtEnd)
            {
                XmlElement XE = XDoc.CreateElement("block");
                XDoc.ChildNodes[0].AppendChild(XE);
            }

            StepList = XDoc.ChildNodes[0].ChildNodes;
            // Only file scripts read options. leaveall skips Cleanup, nocameralock skips the lock
            // and the camera return, and noreturn leaves the camera in place.
            XmlNodeList Options = XDoc.GetElementsByTagName("option");

            if (Options != null)
            {
                foreach (XmlNode XN in Options)
                {
                    string Name = XN.Attributes["name"].Value;
                    Debug.Log("Processing Option: " + Name);

                    if (Name == "leaveall")
                    {
                        CleanupAtEnd = false;
                    }
                    if (Name == "nocameralock")
                    {
                        CameraControl = false;
                    }
                    if (Name == "noreturn")
                    {
                        CameraReturn = CameraOnFinish.leave;
                    }
                }
            }
        }

        if (CameraControl)
        {
            Debug.Log("Locking Camera!");

            ControlSystem.LockControl(gameObject);
        }
    }
    private XmlNodeList StepList;

    /// <summary>
    /// ActiveStep is only ever set to 0, so the count check stops play only when StepList is empty.
    /// </summary>
    private int ActiveStep = 0;
    /// <summary>
    /// Non-blocking steps stay in Active and run alongside later ones. Trace for
    /// &lt;a&gt;&lt;b/&gt;&lt;/a&gt;&lt;c/&gt;: a starts and allows children, so a is pushed on
    /// Parents and b starts. b has no sibling, so GetNextNode pops a, calls its EndPersistent and
    /// moves on to c.
    /// </summary>
    private void NextSteps(bool first = false)
    {
        if (StepList == null)
        {
            Debug.Log("List Empty!");
            StopPlaying();
            return;
        }

        if (ActiveStep >= StepList.Count)
        {
            Debug.Log("Done!");
            StopPlaying();
            return;
        }

        while (CurrentNode != null)
        {
            // Only a node that produced a step allowing children is entered; an unknown element
            // leaves ThisStep null, so its children are passed over.
            if (!Assigned && CurrentNode.HasChildNodes && ThisStep != null && ThisStep.AllowChildren())
            {
                Parents.Add(ThisStep);
                CurrentNode = CurrentNode.ChildNodes[0];
                Assigned = true;
            }

            // Assigned means CurrentNode was just set and must be played itself rather than passed
            // over.
            if (!Assigned)
            {
                CurrentNode = GetNextNode(CurrentNode);
            }
            else
            {
                Assigned = false;
            }

            if (CurrentNode == null)
            {
                return;
            }

            string MethodName = CurrentNode.Name;
            // The name must be a ScriptStep subclass that Type.GetType finds without an assembly
            // name; other types fail the cast.
            System.Type OType = System.Type.GetType(MethodName);

            if (OType == null)
            {
                Debug.LogWarning("Type Not Found: " + MethodName + " - Step Will Be Skipped");
                ThisStep = null;
            }
            else
            {
                object OInstance = (ScriptStep)System.Activator.CreateInstance(OType);
                PropertyInfo[] PIs = OType.GetProperties();

                // Properties get the attribute text unconverted; names match regardless of case.
                foreach (PropertyInfo PI in PIs)
                {
                    string SearchName = PI.Name.ToLower();

                    foreach (XmlAttribute XA in CurrentNode.Attributes)
                    {
                        if (XA.Name.ToLower() == SearchName)
                        {
                            PI.SetValue(OInstance, XA.InnerText, null);
                            break;
                        }
                    }
                }

                FieldInfo[] FIs = OType.GetFields();

                foreach (FieldInfo FI in FIs)
                {
                    // The base state fields cannot be set from XML.
                    if (FI.Name == "Persistent" || FI.Name == "Parent" || FI.Name == "Blocking" || FI.Name == "Complete")
                    {
                        continue;
                    }

                    // An XmlNode field receives the step's own element, giving the step access to
                    // its children.
                    if (FI.FieldType == typeof(XmlNode))
                    {
                        FI.SetValue(OInstance, CurrentNode);
                    }

                    string SearchName = FI.Name.ToLower();

                    foreach (XmlAttribute XA in CurrentNode.Attributes)
                    {
                        if (XA.Name.ToLower() == SearchName)
                        {
                            try
                            {
                                // For example, duration="3" sets a float Duration to 3.0. A failed
                                // parse is logged and the field keeps its initializer.
                                switch (FI.FieldType.Name)
                                {
                                    case "Single":
                                        FI.SetValue(OInstance, float.Parse(XA.InnerText));
                                        break;

                                    case "Double":
                                        FI.SetValue(OInstance, double.Parse(XA.InnerText));
                                        break;

                                    case "Int32":
                                        FI.SetValue(OInstance, int.Parse(XA.InnerText));
                                        break;

                                    case "Boolean":
                                        FI.SetValue(OInstance, bool.Parse(XA.InnerText));
                                        break;

                                    default:
                                        FI.SetValue(OInstance, XA.InnerText);
                                        break;
                                }
                            }
                            catch (System.Exception E)
                            {
                                Debug.LogWarning("Step " + MethodName + ": Attribute " + XA.Name + " Not Set - " + E.Message);
                            }
                            break;
                        }
                    }
                }

                ThisStep = (ScriptStep)OInstance;
                ThisStep.Parent = this;
                Active.Add(ThisStep);
                ThisStep.Begin();

                // A step finished within Begin is retired at once unless it is persistent. A step
                // still blocking ends this pass, and the next pass resumes from its node.
                if (ThisStep.Complete)
                {
                    if(!ThisStep.Persistent)
                    {
                        Active.Remove(ThisStep);
                        Complete.Add(ThisStep);
                    }
                }
                else if(ThisStep.Blocking)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Climbing stops at an element named script or when Parents is empty, which keeps a subscript
    /// inside its own node; there play stops and null is returned.
    /// </summary>
    private XmlNode GetNextNode(XmlNode CN)
    {
        XmlNode Ret = CN.NextSibling;

        if (Ret == null)
        {
            if(CN.ParentNode != null && CN.ParentNode.Name != "script" && Parents.Count > 0)
            {
                ScriptStep Parent = Parents[Parents.Count - 1];
                Parents.RemoveAt(Parents.Count - 1);

                Parent.EndPersistent();

                return GetNextNode(CN.ParentNode);
            }

            StopPlaying();
            return null;
        }

        return Ret;
    }

    private Dictionary<string, string> Data = new Dictionary<string, string>();
    private XmlNode CurrentNode;
    private ScriptStep ThisStep;

    /// <summary>
    /// Depth-first search of all descendants, inactive ones included.
    /// </summary>
    private GameObject GetChildByName(GameObject Par, string Name)
    {
        for (int i = 0; i < Par.transform.GetChildCount(); i++)
        {
            GameObject G = Par.transform.GetChild(i).gameObject;

            if (G.name == Name)
            {
                return G;
            }

            G = GetChildByName(G, Name);

            if (G != null)
            {
                return G;
            }
        }

        return null;
    }

    /// <summary>
    /// Handles only slash paths; walking children from an active base reaches inactive objects that
    /// GameObject.Find misses.
    /// </summary>
    public GameObject GetInactiveObjectByName(string Name)
    {
        string[] Names = Name.Split('/');

        if (Names.Length > 1)
        {
            GameObject G = GetObjectByName(Names[0]);

            if (G != null)
            {
                for (int i = 1; i < Names.Length && G != null; i++)
                {
                    G = GetChildByName(G, Names[i]);
                }

                return G;
            }
            else
            {
                Debug.LogError("Unable To Find Base Object " + Names[0]);
            }
        }

        return null;
    }

    /// <summary>
    /// For example, "Pump/Valve" finds Pump, then its first descendant named Valve at any depth. A
    /// single name is searched under FocusedObject first, then globally.
    /// </summary>
    public GameObject GetObjectByName(string Name)
    {
        if (Name == null)
        {
            return null;
        }

        string[] Names = Name.Split('/');

        if (Names.Length > 1)
        {
            GameObject G = GetObjectByName(Names[0]);

            if (G == null)
            {
                return null;
            }

            for (int i = 1; i < Names.Length && G != null; i++)
            {
                G = GetChildByName(G, Names[i]);
            }

            return G;
        }

        if (FocusedObject == null)
        {
            return GameObject.Find(Name);
        }

        GameObject T = GetChildByName(FocusedObject, Name);

        if (T != null)
        {
            return T;
        }

        return GameObject.Find(Name);
    }

    public GameObject Get(string Name)
    {
        GameObject Ret = GetObjectByName(Name);

        if (Ret == null)
        {
            Ret = GetInactiveObjectByName(Name);
        }

        return Ret;
    }

    /// <summary>
    /// Starts true so that the first NextSteps plays StepList[0] itself.
    /// </summary>
    private bool Assigned = true;
}
