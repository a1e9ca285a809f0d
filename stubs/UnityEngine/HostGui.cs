// Stand-in for Unity's IMGUI, host side (not Unity API; src/ never calls it): press a GUI.Button by its text, read what OnGUI drew. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Host
	{
		// The next OnGUI pass's GUI.Button with this text returns true, once (unused presses end with that pass).
		public static void PressButton(string text) { GUI.Press(text); }

		// The texts drawn (labels, boxes, buttons; empty ones left out) in the last OnGUI pass, in drawing order.
		public static IReadOnlyList<string> Drawn { get { return GUI.LastDrawn; } }

		// The textures drawn in the last OnGUI pass with the GUI.color each was drawn in, in drawing order.
		public static IReadOnlyList<(Texture texture, Color color)> DrawnTextures { get { return GUI.LastTextures; } }
	}
}
