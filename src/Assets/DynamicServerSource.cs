/*
 * Binds server data codes to lists of SharedProperty objects and keeps them in step with a
 * subscription server over HTTP. AddData and RemoveData maintain DataList and raise
 * PublicDataChanged, which Update turns into a Resubscribe. ChangeScan first posts the joined code
 * list to /subscribe to get an id. It then polls /update?id=… each time the previous scan has
 * finished, and pushes every matching 'point' value into the bound properties. Numeric values can
 * instead be eased over one second through AnimationSet, which Update advances. Host and port come
 * from the ARDIServer on the core object, and a change of server drops the subscription and starts
 * over.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;

public class DynamicServerSource : MonoBehaviour {

	public class DynamicData {
		public string Source;
		public List<SharedProperty> Props = new List<SharedProperty>();
	}

	/// <summary>
	/// Keys are removed as soon as their list becomes empty, so every key here is a code that still
	/// has at least one binding.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, List<SharedProperty>> DataList = new Dictionary<string, List<SharedProperty>>();
	[HideInInspector]
	public bool Subscribed;

	/// <summary>
	/// Processing is set during parsing, Full when the server answers "Too Many Users", and Error
	/// when the request or its parsing fails.
	/// </summary>
	public enum Status {Disconnected,Waiting,Processing,Error,Full};
	public Status Stat = Status.Disconnected;

	public Animator ButtonAnimator;

	public bool AnimateIncoming;

	/// <summary>
	/// Values for codes listed here are always set directly, never eased.
	/// </summary>
	public List<string> PreventAnimationOn = new List<string>();

	/// <summary>
	/// Interrupted starts true and is set again by Resubscribe. The first response after a
	/// (re)subscribe therefore jumps straight to the server values instead of easing from stale
	/// ones.
	/// </summary>
	private bool Scanning, Interrupted=true;
	private int refreshes;
	private string Subscription = string.Empty;
	private string ExistingServer = string.Empty;
	/// <summary>
	/// Update starts no scan before this time. -1 allows one at once, and a failed scan pushes it 5
	/// seconds ahead.
	/// </summary>
	private float ScanningTimeout=-1;
	private bool PublicDataChanged;
	private ARDIServer ARDI;
	private bool Paused=false;
		
	IEnumerator Unsubscribe(string Sub) {
		Subscribed=false;
		Subscription = string.Empty;
		string url = ExistingServer + "/unsubscribe";
		if (url.ToLower().IndexOf("http") == -1)
			url = "http://" + url;
		WWW query = new WWW(url + "?id=" + Sub);
		yield return query;
	}

	public int RefreshCount {
		get {
			return refreshes;
		}
	}

	public static void Suspend() {
		DynamicServerSource S = DataCore.GetCore().GetComponent<DynamicServerSource>();
		S.Pause();
	}

	public static void Resume() {
		DynamicServerSource S = DataCore.GetCore().GetComponent<DynamicServerSource>();
		S.Unpause();
	}


	/// <summary>
	/// If a ChangeScan returns while paused, it exits before clearing Scanning. Update then starts
	/// no new scan until Unpause launches one.
	/// </summary>
	public void Pause() {
		if (Subscription!=string.Empty) {
			StartCoroutine(Unsubscribe(Subscription));
		}
		Paused = true;
	}
	/// <summary>
	/// Clearing Subscription makes the next ChangeScan send a fresh /subscribe rather than an
	/// update.
	/// </summary>
	public void Unpause() {
		Subscription = string.Empty;
		if (DataList.Count > 0)
			StartCoroutine(ChangeScan());
		Paused = false;
	}

	/// <summary>
	/// A new binding to a known code is given that code's current value, taken from its first
	/// property. Only a new code raises PublicDataChanged, and only then is Animatable recorded.
	/// </summary>
	public void AddData(SharedProperty Prop, string Name, bool Animatable=true) {
		if (DataList.ContainsKey(Name)) {
			if (!DataList[Name].Contains(Prop)) {
				DataList[Name].Add(Prop);
				Prop.Set(DataList[Name][0].Value, true);
			}
		} else {
			List<SharedProperty> L = new List<SharedProperty>();
			L.Add(Prop);
			DataList.Add(Name, L);
			if (!Animatable) {
				if (!PreventAnimationOn.Contains(Name))
					PreventAnimationOn.Add(Name);
			}
			PublicDataChanged = true;
		}

	}

	/// <summary>
	/// Removing a binding only triggers a resubscribe when it was the code's last one.
	/// </summary>
	public void RemoveData(SharedProperty Prop, string Name) {
		if (DataList.ContainsKey(Name)) {
			DataList[Name].Remove(Prop);
			if (DataList[Name].Count == 0) {
				DataList.Remove(Name);
				PublicDataChanged = true;
			}
		}
	}

	public void Reconnect() {
		if (Subscription!=string.Empty)
			StartCoroutine(Unsubscribe(Subscription));
		Subscription = string.Empty;
		Resubscribe();
	}

	IEnumerator ChangeScan() {
		Scanning = true;
		string ThisServer = ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber;
		// When the server address has changed, the old id is dropped on the old server before
		// ExistingServer is switched.
		if ((ThisServer != ExistingServer) && (ExistingServer != string.Empty) && (Subscription != string.Empty)) {
			StartCoroutine(Unsubscribe(Subscription));
			Subscription = string.Empty;
		}
		ExistingServer = ThisServer;
		WWWForm Frm = null;
		string Function = "update?id=" + Subscription;
		if (Subscription == string.Empty) {
			string Codes = string.Empty;
			// Keys are joined with commas, so codes A1 and B2 are sent as "A1,B2".
			foreach(KeyValuePair<string,List<SharedProperty>> KV in DataList) {
				if (Codes!=string.Empty)
					Codes+=",";
				Codes+=KV.Key;
			}
			Function = "subscribe";
			Frm = new WWWForm();
			Frm.AddField("codes", Codes);
			Stat = Status.Disconnected;
			Subscribed=false;
		} else {
			Stat = Status.Waiting;
		}
		string url = ExistingServer + "/" + Function;
		if (url.ToLower().IndexOf("http") == -1)
			url = "http://" + url;		
		WWW query;
		if (Frm!=null)
			query = new WWW(url, Frm);
		else
			query = new WWW(url);
		yield return query;
		if (Paused)
			yield break;

		try {
			// Stat is overwritten with Processing just below. An error state therefore only
			// persists if the parsing that follows throws.
			if (!string.IsNullOrEmpty(query.error)) {
				Debug.Log ("Error Response On Subscription/Update: " + query.error);
				Stat = Status.Error;
				if (ButtonAnimator!=null)
					ButtonAnimator.SetBool("Subscribed", false);
			}
			Stat = Status.Processing;
			// This body is not XML, so LoadXml throws. The catch then keeps Full rather than
			// Error.
			if (query.text == "Too Many Users") {
				Stat = Status.Full;
				if (ButtonAnimator!=null) {
					ButtonAnimator.SetBool("Subscribed", false);
					ButtonAnimator.SetBool("Full", true);
				}
			}

			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml(query.text);
			XmlNodeList Lst = Doc.GetElementsByTagName ("id");
			if (Lst.Count>0) {
				Subscription = Lst[0].InnerText;
				Subscribed = true;
				if (ButtonAnimator!=null) {
					ButtonAnimator.SetBool("Subscribed", true);
					ButtonAnimator.SetBool("Full", false);
				}
			}
			float T = Time.time;
			bool AnyUpdates = false;

			Lst = Doc.GetElementsByTagName ("point");
			// Each point is matched against every code. A point missing its code or value
			// attribute throws and sends the whole response to the catch.
			foreach(XmlNode N in Lst) {
				foreach(KeyValuePair<string,List<SharedProperty>> KV in DataList) {
					if (N.Attributes["code"].Value == KV.Key) {
						if (!AnyUpdates)
							AnyUpdates = true;
						if (AnimateIncoming && !Interrupted && !PreventAnimationOn.Contains(KV.Key)) {
							AnimatedProperties AP = new AnimatedProperties (KV.Value.ToArray(), N.Attributes["value"].Value, T);
							// If the constructor could not parse both numbers, it has already set
							// the value directly and left Prop empty, so Update's pass over this
							// entry sets nothing.
							if (AP.Prop != null)
								AnimationSet.Add (AP);
						} else {
							foreach(SharedProperty P in KV.Value) {
								P.Set(N.Attributes["value"].Value, true);
							}
						}
					}
				}
			}
			Interrupted = false;
			if (AnyUpdates) {
				refreshes++;
				if (ButtonAnimator!=null)
					ButtonAnimator.SetTrigger("DataPulse");
			}
		} catch {
			if (Stat != Status.Full)
				Stat = Status.Error;
			if (ButtonAnimator!=null)
				ButtonAnimator.SetBool("Subscribed", false);
			Subscription = string.Empty;
			ScanningTimeout = Time.time + 5;			
		}
		Scanning = false;
	}

	/// <summary>
	/// Bindings whose names cannot be read (for example a destroyed component) are pruned before
	/// subscribing. Each removal changes a collection that is being enumerated, so the loop breaks
	/// out and restarts until a full pass removes nothing.
	/// </summary>
	void Resubscribe() {
		Interrupted=true;
		Debug.LogWarning("Unsubscribe/Resubscribe!");
		if (Subscription!=string.Empty)
			StartCoroutine(Unsubscribe(Subscription));
		Subscription=string.Empty;
		Stat = Status.Disconnected;

		string LogString="Subscriptions: ";
		bool restart = true;
		while (restart) {
			restart = false;
			LogString="Subscriptions: ";
			foreach(KeyValuePair<string,List<SharedProperty>> KV in DataList) {
				LogString+="\r\nProperty: " + KV.Key;
				try {
					foreach(SharedProperty P in KV.Value) {
						try {
							LogString+= " | " + P.name + "." + P.Name;
						} catch {
							string Nm = KV.Key;
							DataList[Nm].Remove(P);
							if (DataList[Nm].Count == 0) {
								DataList.Remove(Nm);
								restart = true;
								PublicDataChanged = true;
								break;
							}
							restart = true;
							break;
						}
					}
					if (restart)
						break;
				} catch {
					string Nm = KV.Key;
					DataList.Remove(Nm);
					restart = true;
					PublicDataChanged = true;
					break;
				}
			}
		}
		if (DataList.Count > 0) {
			if (ButtonAnimator!=null)
				ButtonAnimator.SetBool("WantSubscription", true);
			if (ButtonAnimator!=null)
				ButtonAnimator.SetBool("Subscribed", false);
			StartCoroutine(ChangeScan());
		} else {
			if (ButtonAnimator!=null)
				ButtonAnimator.SetBool("WantSubscription", false);
			if (ButtonAnimator!=null)
				ButtonAnimator.SetBool("Subscribed", false);
		}
	}

	/// <summary>
	/// FromValue comes from the first property's current value and ToValue from the incoming text.
	/// Both must parse as floats, or the values are applied directly.
	/// </summary>
	private class AnimatedProperties {
		public float FromValue=0;
		public float ToValue=0;
		public float UpdateTime=0;

		public List<SharedProperty> Prop = new List<SharedProperty>();

		public AnimatedProperties(SharedProperty[] P, string Target, float Tm) {
			try {
				FromValue = float.Parse (P[0].Value);
				ToValue = float.Parse (Target);
			} catch {
				foreach (SharedProperty Item in P) {
					Item.Set (Target, true);
				}
				return;
			}
			foreach(SharedProperty Item in P) {
				Prop.Add(Item);
			}
			UpdateTime = Tm;
		}
	}

	List<AnimatedProperties> AnimationSet = new List<AnimatedProperties>();

	/// <summary>
	/// The ARDIServer is looked up each frame until found. Nothing else runs before that.
	/// </summary>
	void Update() {
		if (ARDI == null) {
			ARDI = DataCore.GetCore().GetComponent<ARDIServer> ();
		}
		if (ARDI == null)
			return;
		if (PublicDataChanged && (ARDI!=null) && (ARDI.SubscriptionHostName!=string.Empty)) {
			PublicDataChanged=false;
			Debug.Log ("Resubscribing...");
			Resubscribe();
		}
		string ThisServer = ARDI.SubscriptionHostName + ":" + ARDI.SubscriptionPortNumber;
		if ((ThisServer != ExistingServer) && (ExistingServer != string.Empty) && (Subscription != string.Empty)) {
			// Resubscribe's unsubscribe request is built from ExistingServer while it still holds
			// the old address, so it reaches the old server. The new ChangeScan then moves
			// ExistingServer to the new one.
			StopAllCoroutines();
			Resubscribe();
		}

		// Because each scan starts as soon as the previous one ends, polling runs back to back,
		// paced only by request latency.
		if (!Scanning && (DataList.Count>0) && (Time.time > ScanningTimeout))
			StartCoroutine(ChangeScan());

		if (AnimateIncoming) {
			float ti = Time.time;
			// The loop runs backwards so that RemoveAt leaves the indices still to visit
			// unchanged.
			for (int i=AnimationSet.Count-1;i>=0;i--) {
				float elapsed = ti - AnimationSet[i].UpdateTime;
				// Elapsed seconds serve directly as the Lerp factor. Easing from 10 to 20, after
				// 0.25 s the value is 12.5, and after more than 1 s it snaps to 20 and the entry
				// is dropped.
				if (elapsed>1) {
					foreach (SharedProperty Prop in AnimationSet[i].Prop) {
						try {
							Prop.Set (AnimationSet[i].ToValue.ToString(), true);
						} catch {
						}
					}
					AnimationSet.RemoveAt(i);
				} else {
					foreach (SharedProperty Prop in AnimationSet[i].Prop) {
						try {
							Prop.Set (Mathf.Lerp(AnimationSet[i].FromValue, AnimationSet[i].ToValue, elapsed).ToString(), true);
						} catch {
						}
					}
				}

			}
		}

	}

	/// <summary>
	/// To is added under the first code whose list holds From. No value is copied, and no
	/// resubscribe is raised.
	/// </summary>
	public void CopyData(SharedProperty From, SharedProperty To) {
		foreach(KeyValuePair<string,List<SharedProperty>> KV in DataList) {
			if (KV.Value.Contains (From)) {
				DataList[KV.Key].Add(To);					
				return;
			}
		}
	}

	/// <summary>
	/// Any failure, such as a missing core object or component, is swallowed.
	/// </summary>
	public static void ObjectDestroyed(GameObject O) {
		// Expensive...
		try {
			DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
			DSS.UnlinkObject(O);
		} catch {
		}
	}

	/// <summary>
	/// Only the first code holding P loses it. The break is required because that code may have
	/// just been removed from the dictionary being enumerated.
	/// </summary>
	public void UnlinkProperty(SharedProperty P) {
		foreach(KeyValuePair<string,List<SharedProperty>> KV in DataList) {
			if (KV.Value.Contains(P)) {
				DataList[KV.Key].Remove(P);
				if (DataList[KV.Key].Count == 0) {
					DataList.Remove(KV.Key);
					PublicDataChanged = true;
				}
				break;
			}
		}
		string LogString="Subscriptions: ";
		foreach(KeyValuePair<string,List<SharedProperty>> KV in DataList) {
			LogString+="\r\nProperty: " + KV.Key;
			foreach(SharedProperty Pro in KV.Value) {
				LogString+= " | " + Pro.name + "." + Pro.Name;
			}
		}
		Debug.LogWarning (LogString);
		if (!Scanning && (DataList.Count > 0))
			StartCoroutine(ChangeScan());
	}

	/// <summary>
	/// After each removal, enumeration restarts because the collections were modified. The loop
	/// ends once a full pass finds no property on O.
	/// </summary>
	public void UnlinkObject(GameObject O) {
		bool restart = true;
		while (restart) {
			restart=false;
			foreach(KeyValuePair<string,List<SharedProperty>> KV in DataList) {
				for(int i=0;i<KV.Value.Count;i++) {
					if (KV.Value[i].gameObject == O) {
						string Nm = KV.Key;
						DataList[Nm].Remove(KV.Value[i]);
						if (KV.Value.Count == 0) {
							DataList.Remove(Nm);
							PublicDataChanged = true;
							restart=true;
							break;
						} else {
							restart=true;
							break;
						}
					}
				}
				if (restart)
					break;
			}
		}
	}
}
