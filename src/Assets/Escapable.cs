/*
 * Keeps a stack of escapable actions. Escape, or the optional on-screen button, calls Escaped on
 * the most recently added action and pops it. When none remain, it quits the application or loads
 * SceneName, depending on OnLastEscape. The static members go through Esc, which is set in Start,
 * so they need an instance to have started first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Escapable : MonoBehaviour {

	public enum EscapeOptions { none, gotoscene, exitapplication };



	public EscapeOptions OnLastEscape;
	public string SceneName="";
	public Texture2D EscButtonTexture;

	public static Escapable Esc;
	private List<EscapableAction> Actions;

	private float LastEscape = -1;

	void Start () {
		Actions = new List<EscapableAction>();
		Esc = this;
	}

	public static void AddEscapable(EscapableAction Act) {
		if (Esc.Actions.Contains(Act)) {
			int i = Esc.Actions.IndexOf(Act);
			try { // can cause problems when changing scenes
				Esc.Actions[i].Escaped();
			} catch {
				Esc.Actions.RemoveAt(i);
			}
		}
		Esc.Actions.Add(Act);
	}

	public static void RemoveEscapable(EscapableAction Act) {
		Esc.Actions.Remove(Act);
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Escapes less than 0.1 s apart are ignored.
			if (Time.time - LastEscape > 0.1) {
				Escape();
				LastEscape = Time.time;
			}
		}
	}

	public static void Escape() {
		if (Esc.Actions.Count > 0) {
			EscapableAction A = Esc.Actions[Esc.Actions.Count-1];
			try { // can cause problems when changing scenes
				A.Escaped();
				if (Esc.Actions.Contains(A))
					Esc.Actions.Remove(A);
			} catch {
				if (Esc.Actions.Contains(A))
					Esc.Actions.Remove(A);
			}
		} else {
			if (Esc.OnLastEscape == EscapeOptions.exitapplication)
				Application.Quit();
			if (Esc.OnLastEscape == EscapeOptions.gotoscene)
				Application.LoadLevel(Esc.SceneName);
		}
	}
	

	void OnGUI() {
		if ((EscButtonTexture!=null) && (Esc.Actions.Count>0)) {
			GUIStyle gs = new GUIStyle();
			gs.normal.background = EscButtonTexture;
			// The x offset is the texture width divided by the aspect ratio. On 1920×1080 a
			// 128-pixel texture gives 128/1.78 ≈ 72, so the button sits at x ≈ 1848.
			if (GUI.Button(new Rect(Screen.width-EscButtonTexture.width/((float)Screen.width/Screen.height),Screen.height-EscButtonTexture.height, EscButtonTexture.width, EscButtonTexture.height), string.Empty, gs)) {
				Escape();
			}
		}
	}

}
