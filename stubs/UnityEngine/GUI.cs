// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUISkin, GUIContent, TextAnchor): draws nothing, records texts. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only two of Unity's nine anchors are defined here; MiddleCenter keeps Unity's value 4.
	/// </summary>
	public enum TextAnchor { UpperLeft, MiddleCenter = 4 }

	public class GUIContent
	{
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		readonly GUIStyleState m_Normal = new GUIStyleState();
		public TextAnchor alignment { get; set; }
		public float fixedHeight { get; set; }
		public GUIStyleState normal { get { return m_Normal; } }

		// No font here: 8 pixels a character on the longest line, 16 pixels a line (or fixedHeight when set).
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = (content != null && content.text != null ? content.text : "").Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			return new Vector2(longest * 8f, fixedHeight > 0f ? fixedHeight : lines.Length * 16f);
		}
	}

	public class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle label { get { return GetStyle("label"); } }

		// A style per name, made the first time it is asked for.
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s;
			if (!styles.TryGetValue(styleName ?? "", out s)) styles[styleName ?? ""] = s = new GUIStyle();
			return s;
		}
	}

	public static class GUI
	{
		static GUISkin s_Skin, s_Default;
		static List<string> s_Drawn = new List<string>(), s_Last = new List<string>();
		static List<string> s_Pending = new List<string>(), s_Armed = new List<string>();
		static List<(Texture texture, Color color)> s_Textures = new List<(Texture, Color)>(), s_LastTextures = new List<(Texture, Color)>();

		public static Color color { get; set; } = Color.white;
		/// <summary>
		/// Stored, and reset by HostBeginPass, but nothing in this stub reads it, whereas Unity
		/// transforms all GUI drawing by this matrix.
		/// </summary>
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		// Setting null goes back to the default skin, as in Unity.
		public static GUISkin skin
		{
			get
			{
				if (s_Skin != null) return s_Skin;
				if ((object)s_Default == null) s_Default = new GUISkin { name = "Default" };
				return s_Default;
			}
			set { s_Skin = value; }
		}

		static void Drawn(string text) { if (!string.IsNullOrEmpty(text)) s_Drawn.Add(text); }

		public static void Label(Rect position, string text, GUIStyle style) { Drawn(text); }
		public static void Box(Rect position, string text) { Drawn(text); }
		public static void Box(Rect position, string text, GUIStyle style) { Drawn(text); }
		public static bool Button(Rect position, string text) { return Button(position, text, null); }

		// True once for a button whose text the host pressed before this pass.
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			Drawn(text);
			return s_Armed.Remove(text ?? "");
		}

		/// <summary>
		/// The position is ignored; only the texture and the current GUI.color are recorded.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image) { s_Textures.Add((image, color)); }
		/// <summary>
		/// Empty in this stub, whereas Unity offsets and clips the controls drawn until EndGroup to
		/// the group's rectangle.
		/// </summary>
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		// Host side (Host.Frame, HostGui.cs).
		internal static void Press(string text) { s_Pending.Add(text ?? ""); }
		internal static IReadOnlyList<string> LastDrawn { get { return s_Last.AsReadOnly(); } }
		internal static IReadOnlyList<(Texture texture, Color color)> LastTextures { get { return s_LastTextures.AsReadOnly(); } }

		internal static void HostBeginPass()
		{
			s_Drawn = new List<string>();
			s_Textures = new List<(Texture, Color)>();
			s_Armed = s_Pending;
			s_Pending = new List<string>();
			color = Color.white;
			matrix = Matrix4x4.identity;
			s_Skin = null;
		}

		internal static void HostEndPass()
		{
			s_Last = s_Drawn;
			s_Drawn = new List<string>();
			s_LastTextures = s_Textures;
			s_Textures = new List<(Texture, Color)>();
			s_Armed = new List<string>();
		}

		internal static void HostClear()
		{
			s_Drawn = new List<string>(); s_Last = new List<string>();
			s_Pending = new List<string>(); s_Armed = new List<string>();
			s_Textures = new List<(Texture, Color)>(); s_LastTextures = new List<(Texture, Color)>();
			color = Color.white; matrix = Matrix4x4.identity; s_Skin = null;
		}
	}
}
