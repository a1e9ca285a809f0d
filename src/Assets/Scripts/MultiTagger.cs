/*
 * Tracks square barcode markers through the attached ARController and keeps a clone of Target
 * under OriginPoint at each visible marker's pose. When a marker is lost, its clone lingers for
 * LingerTiming seconds before it is destroyed. Fake scans spawn a clone with no camera tracking
 * and lock it, and Back replays earlier scans from the history. Scan history, locks, linger timers
 * and bad-scan flags are static and shared by the instance and static methods. MarkerList is only
 * built in the first Update, so Lock(id, false) and IsMarkerVisible rely on Update having run at
 * least once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MultiTagger : MonoBehaviour {
	
	/// <summary>
	/// Set after the first Update has created the ARMarker components.
	/// </summary>
	private bool Initialised;
	public GameObject SiteRoot;
	public GameObject OriginPoint;
	public GameObject Target;
	public float LingerTiming;
	public ToggleSet Toggles;
	public float MarkerScale = 0.08f;
	public int Range = 10;
	public int DebuggingTag = 9;
	public UITransition ConnectionUI;
	public GameObject CameraLoadingUI;

	private ARController AR;
	/// <summary>
	/// Set in Start, as Instance is; the static False* wrappers and Back call through this
	/// reference.
	/// </summary>
	private static MultiTagger MTag;
	private bool MarkerSetChanged;
	private bool VideoLive, m_showcameraui;
	private List<ARMarker> ActiveMarkers;
	/// <summary>
	/// Indexed by BarcodeID with length Range; a null slot means no clone currently exists for that
	/// barcode.
	/// </summary>
	private GameObject[] Instances;
	/// <summary>
	/// An entry with a nonzero MarkerID stands for a marker scan; otherwise its ARDIID is used.
	/// </summary>
	private static List<HistoryItem> ScanHistory = new List<HistoryItem>();
	private static List<ARMarker> MarkerList = null;
	/// <summary>
	/// Lock(id, true) empties this list before adding, so it holds at most one entry.
	/// </summary>
	private static List<LockedItem> Locks = new List<LockedItem>();
	private GameObject FakeMarker;
	/// <summary>
	/// String form of the current fake scan's ID, or empty when there is none; IsFake compares
	/// against it.
	/// </summary>
	private static string FakeMarkerID = string.Empty;
	/// <summary>
	/// Keyed by barcode ID, holds the Time.time at which the marker was lost; LingerObjects holds
	/// the clone for the same key.
	/// </summary>
	private static Dictionary<int, float> LingerTimers = new Dictionary<int, float>();
	private static Dictionary<int, GameObject> LingerObjects = new Dictionary<int, GameObject>();
	/// <summary>
	/// IDs whose clone is destroyed at once on loss instead of lingering; the flag is consumed when
	/// that happens.
	/// </summary>
	private static List<int> BadScans = new List<int>();

	public static MultiTagger Instance;

	private class HistoryItem {
		public int ARDIID;
		public int MarkerID;
	}
	
	private class LockedItem {
		public int ARDIID;
		public int MarkerID;
		public GameObject Root;
	}
	
	/// <summary>
	/// Registers Log as the ARController log callback, so any AR log message raises
	/// MarkerSetChanged until the end of the next Update.
	/// </summary>
	void Start() {
		MTag = this;
		AR = GetComponent<ARController>();
		ARController.logCallback = Log;
		Instance = this;
	}

	public void Log(string S) {
		if (!MarkerSetChanged) {
			MarkerSetChanged = true;
		}
	}
	public static bool IsFake(string id) {
		if (FakeMarkerID == id) {
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Locking is ignored if MarkerID is already locked; otherwise every existing locked root is
	/// destroyed before the new one is stored. Unlocking keeps the root when the marker is visible,
	/// so it resumes following the camera, and destroys it otherwise.
	/// </summary>
	public static void Lock(int MarkerID, bool IsLocked, GameObject Obj = null) {
		string ObjName = Obj != null ? Obj.name : "null";

		if (IsLocked) {
			Debug.LogWarning("Locking New Marker ID# " + MarkerID + " / " + IsLocked + " / " + ObjName);
		} else {
			Debug.LogWarning("Unlocking New Marker ID# " + MarkerID + " / " + IsLocked + " / " + ObjName);
		}

		foreach (LockedItem item in Locks) {
			if (item.MarkerID == MarkerID && IsLocked == true) {
				return;
			}
		}
		
		if (IsLocked) {
			LockedItem L = new LockedItem();
			L.Root = Obj;
			L.MarkerID = MarkerID;
			
			for (int i=Locks.Count-1;i>=0;i--) {
				try {
					// Reading Root.name throws when Root is null, which skips Destroy; the catch
					// swallows this.
					Debug.LogError("Erasing Existing Locked Item: " + Locks[i].Root.name);
					Destroy(Locks[i].Root);
				} catch {
				}

				try {
					if (LingerTimers.ContainsKey(MarkerID)) {
						LingerTimers.Remove(MarkerID);
						LingerObjects.Remove(MarkerID);
					}
				} catch {
				}
				
				Locks.RemoveAt(i);
			}
			
			Locks.Add(L);
		} else {
			bool QualifiedUnlock = false;

			// The unlock qualifies only if a real marker with this barcode is visible right now.
			for (int i=MarkerList.Count-1;i>=0;i--) {
				ARMarker M = MarkerList[i];
				
				if (M.Visible == true) {
					if (M.BarcodeID == MarkerID) {
						QualifiedUnlock = true;
					}
				}
			}

			bool Reset = false;

			for (int i=Locks.Count-1;i>=0;i--) {
				if (Locks[i].MarkerID == MarkerID) {
					if (!QualifiedUnlock) {
						try {
							Destroy(Locks[i].Root);
						} catch {
							Debug.LogError("Exception Erasing Item");
						}
					} else {
						Debug.LogError("Scan Unlocked: " + Locks[i].Root.name);
					}

					Reset = true;
					Locks.RemoveAt(i);
					break;
				}
			}

			// When no lock matched, the first locked root is destroyed, but its entry stays in
			// Locks.
			if (!Reset) {
				if (Locks.Count > 0) {
					try {
						Debug.LogError("Erasing Existing Locked Item: " + Locks[0].Root.name);
						Destroy(Locks[0].Root);
					} catch {
					}
				}
			}
		}
	}
	
	private static bool ContainsLock(int MarkerID) {
		foreach (LockedItem item in Locks) {
			if (item.MarkerID == MarkerID) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// More than one entry is required because Back discards the current entry and replays the one
	/// before it.
	/// </summary>
	public static bool HasHistory() {
		if (ScanHistory.Count > 1) {
			return true;
		}
		
		return false;
	}
	
	public static bool Locked(int MarkerID) {
		return ContainsLock(MarkerID);
	}
	
	
	private void FakeCloseMarker() {
		if (FakeMarker != null) {
			AR2DCanvas.Unregister(FakeMarker);
			Destroy(FakeMarker);
			FakeMarker = null;
            FakeMarkerID = string.Empty;
        }
	}
	
	/// <summary>
	/// With history [A, B], Back removes B, takes A and removes it, and the fake scan then re-adds
	/// A, leaving [A]. This needs at least two entries.
	/// </summary>
	public static void Back() {
		ScanHistory.RemoveAt(ScanHistory.Count-1);
		HistoryItem hItem = ScanHistory[ScanHistory.Count-1];
		ScanHistory.RemoveAt(ScanHistory.Count-1);
		
		// ID scans leave MarkerID at 0, so a zero value selects the ARDIID path.
		if (hItem.MarkerID != 0) {
			MTag.FakeScanMarker(hItem.MarkerID);
		} else {
			MTag.FakeScanID(hItem.ARDIID.ToString());
		}
	}

	public void ClearHistory() {
		ScanHistory.Clear();
	}
	
	
	/// <summary>
	/// Clears toggles, replaces any existing fake clone, records the scan, and locks the new clone,
	/// which destroys any other locked object.
	/// </summary>
	private void FakeScanMarker(int MarkerID) {
		Toggles.Escape();
		
		if (FakeMarker != null) {
			AR2DCanvas.Unregister(FakeMarker);
			Destroy(FakeMarker);
			FakeMarker = null;
		}
		
		HistoryItem MarkerItem = new HistoryItem();
		MarkerItem.MarkerID = MarkerID;
		ScanHistory.Add(MarkerItem);

        FakeMarkerID = MarkerID.ToString();
        FakeMarker = (GameObject)Instantiate(Target);
		ARTagInfo Info = FakeMarker.AddComponent<ARTagInfo>();
		Info.MarkerID = MarkerID;
		Info.Fake = true;
		
		MultiTagger.Lock(MarkerID, true, FakeMarker);
		FakeMarker.SetActive(true);
	}
	
	private void FakeScanID(string ARDIID) {
		Toggles.Escape();
		
		if (FakeMarker != null) {
			AR2DCanvas.Unregister(FakeMarker);
			Destroy(FakeMarker);
			FakeMarker = null;
		}

		// A failed parse is swallowed, so the scan is simply left out of the history.
		try {
			HistoryItem Item = new HistoryItem();
			Item.ARDIID = int.Parse(ARDIID);
			ScanHistory.Add(Item);
		} catch {
		}
		
		FakeMarkerID = ARDIID;
        FakeMarker = (GameObject)Instantiate(Target);
		ARTagInfo Info = FakeMarker.AddComponent<ARTagInfo>();
		Info.ARDIID = ARDIID;
		Info.Fake = true;
		
		MultiTagger.Lock(int.Parse(ARDIID), true, FakeMarker);
		FakeMarker.SetActive(true);
        FakeMarkerID = ARDIID;

        // Gives the clone's ToggleLock the numeric ID so it can refer to this lock.
        ToggleLock TogLock = FakeMarker.GetComponentInChildren<ToggleLock>();

        if (TogLock != null) {
            try {
                TogLock.LockID = int.Parse(ARDIID);
            } catch {

            }
        }
    }
	
    /// <summary>
    /// Reports the visibility of the last MarkerList entry with this barcode, or false if there is
    /// none.
    /// </summary>
    public bool IsMarkerVisible(int Marker) {
        for (int i=MarkerList.Count-1;i>=0;i--) {
            ARMarker M = MarkerList[i];
            
            if (M.BarcodeID == Marker) {
                if (M.Visible == true) {
                    return true;
                } else {
                    return false;
                }
            }
            
        }
        
        return false;
    }
	
	public static void FalseScanMarker(int ID) {
		MTag.FakeScanMarker(ID);
	}
	
	public static void FalseScanID(string ARDIID) {
		MTag.FakeScanID(ARDIID);
	}
	
	public static void FalseScanClose() {
		MTag.FakeCloseMarker();
	}

    /// <summary>
    /// Flags the ID so that the next time its marker is lost, Update destroys the clone instead of
    /// starting a linger.
    /// </summary>
    public static void BadScan(int id) {
        if (!BadScans.Contains(id)) {
            BadScans.Add(id);
        }
    }

	/// <summary>
	/// Hands over the lingering clone and drops its timer. If the marker is still hidden, the next
	/// Update finds the clone still in Instances and starts a new timer.
	/// </summary>
	public static GameObject IsLingering(int id) {
		if (LingerTimers.ContainsKey(id)) {
			LingerTimers.Remove(id);
			GameObject G = LingerObjects[id];
			LingerObjects.Remove(id);
			return G;
		} else {
			return null;
		}
	}
	
	void Update() {
		if (Input.GetKeyDown(KeyCode.Space)) {
			FakeScanMarker(DebuggingTag);
		}
		
		// Escape unwinds one layer per press, in order: open toggles, then the fake clone, then
		// the newest lock, and finally quits.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			bool Handled = false;
			Handled = Toggles.Escape();
			
			if (!Handled) {
				if (FakeMarker != null) {
					AR2DCanvas.Unregister(FakeMarker);
					Destroy(FakeMarker);
					FakeMarker = null;
					FakeMarkerID = string.Empty;
					Handled = true;
				}
				
				if (!Handled) {
					if (Locks.Count > 0) {
						Lock(Locks[Locks.Count-1].MarkerID, false, null);
						Handled = true;
					}
					
					if (!Handled) {
						Application.Quit();
					}
				}
			}
		}

        // The camera loading UI is shown once while AR is not running and the connection UI is
        // closed. When AR starts, its animator gets CameraReady only if the UI had been shown.
        // VideoLive never resets.
        if (!VideoLive) {
            if (AR.IsRunning) {
                VideoLive = true;

                if (m_showcameraui) {
                    CameraLoadingUI.GetComponent<Animator>().SetBool("CameraReady", true);
                }
            } else if (!ConnectionUI.IsOpen && !m_showcameraui) {
                CameraLoadingUI.SetActive(true);
                m_showcameraui = true;
            }
        }

        // Barcode IDs run from 0 to Range-1, so each BarcodeID is a valid index into Instances.
        if (!Initialised) {
			ActiveMarkers = new List<ARMarker>();
			MarkerList = new List<ARMarker>();
			Instances = new GameObject[Range];
			
			for (int i=0;i<Range;i++) {
				ARMarker M = gameObject.AddComponent<ARMarker>();
				M.Tag = "Target " + i;
				M.MarkerType = MarkerType.SquareBarcode;
				M.BarcodeID = i;
				M.PatternWidth = MarkerScale;
				M.Filtered = true;
				M.FilterSampleRate = 0.2f;
				M.Load();
				MarkerList.Add(M);
			}
			
			Initialised = true;
		}

		for (int i=MarkerList.Count-1;i>=0;i--) {
			ARMarker M = MarkerList[i];

			if (M.Visible == true) {
                Matrix4x4 Matrix = M.TransformationMatrix;
				Vector3 Position = ARUtilityFunctions.PositionFromMatrix(Matrix);
				Quaternion Rotation = ARUtilityFunctions.QuaternionFromMatrix(Matrix);
			
				GameObject Item = Instances[M.BarcodeID];
				if (Item == null) {
					Debug.Log("Found Marker " + M.BarcodeID);
					Item = (GameObject)Instantiate(Target);
					Item.name = "Marker " + M.BarcodeID;
					Item.transform.parent = OriginPoint.transform;
					Item.transform.localScale = new Vector3(MarkerScale, MarkerScale, MarkerScale);
					Item.layer = 9;
					Item.SetActive(true);
					ARTagInfo Info = Item.AddComponent<ARTagInfo>();
					Info.MarkerID = M.BarcodeID;
					Instances[M.BarcodeID] = Item;
					// A newly found real marker restarts the history with itself as the only
					// entry.
					ClearHistory();
					
					HistoryItem MarkerItem = new HistoryItem();
					MarkerItem.MarkerID = M.BarcodeID;
					ScanHistory.Add(MarkerItem);
				}
				
				// Locked clones keep their last pose instead of following the marker.
				if (!ContainsLock(M.BarcodeID)) {
					Item.transform.position = Position;
					Item.transform.rotation = Rotation;
				}
				
				Item.SetActive(true);
				
				// Seeing the marker again cancels any pending linger.
				if (LingerTimers.ContainsKey(M.BarcodeID)) {
					LingerTimers.Remove(M.BarcodeID);
					LingerObjects.Remove(M.BarcodeID);
				}
			} else {
				int idx = M.BarcodeID;
				if (Instances[idx] != null) {
					if (!ContainsLock(M.BarcodeID)) {
						// A marker lost for the first time uses the current time as its start
						// time; an existing timer supplies its stored start time instead.
						float StartTime = Time.time;
						if (!LingerTimers.ContainsKey(M.BarcodeID)) {
							
							try {
								Debug.Log("Lost Sight of Marker " + M.BarcodeID);

                                bool Qualify = BadScans.Contains(M.BarcodeID);

                                if (!Qualify){
                                    LingerTimers.Add(M.BarcodeID, StartTime);
								    LingerObjects.Add(M.BarcodeID, Instances[idx]);
                                } else {
                                    Destroy(Instances[idx]);
                                    Instances[idx] = null;
                                    BadScans.Remove(M.BarcodeID);
                                }								
							} catch {
							}
						} else {
							StartTime = LingerTimers[M.BarcodeID];
							
							if (Time.time - StartTime > LingerTiming+2) {
								LingerTimers[M.BarcodeID] = StartTime;
							}
						}
						
						// For example, with LingerTiming 3 and a marker lost at t=10, the clone is
						// destroyed on the first frame after t=13.
						if (Time.time - StartTime > LingerTiming) {
							Debug.Log("Linger Time Expired For " + M.BarcodeID);
							LingerTimers.Remove(M.BarcodeID);
							LingerObjects.Remove(M.BarcodeID);
							Destroy(Instances[idx]);
							Instances[idx] = null;
						}
					} else {
						// Locked clones never linger, so any pending timer is dropped.
						if (LingerTimers.ContainsKey(M.BarcodeID)) {
							LingerTimers.Remove(M.BarcodeID);
							LingerObjects.Remove(M.BarcodeID);
						}
					}
				}
			}
		}
		
		// MarkerSetChanged is cleared every frame, so it only reflects log activity since the
		// previous frame.
		MarkerSetChanged = false;
	}
}
