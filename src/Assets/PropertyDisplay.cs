/*
 * Reads 'properties' XML into Digital entries, each holding an ID, a ring mode, and the colours
 * for the zero and one states. LoadFromXML skips IDs already in the list, so the first definition
 * of an ID wins until Clear empties it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml;

public class PropertyDisplay : MonoBehaviour {

	public class Digital {
		public int RingMode=0;
		public int ID=0;
		public Color Zero = new Color(0.9f, 0.1f, 0.1f, 0.8f);
		public Color One = new Color(0.1f, 0.9f, 0.1f, 0.8f);
	}

	public List<Digital> Digitals = new List<Digital>();

	public void Clear() {
		Digitals.Clear ();
	}

	private string GetHex(int val) {
		string HexChars="0123456789ABCDEF";
		// val must be 0 to 15, or the indexer throws.
		return string.Empty + HexChars[val];
	}

	/// <summary>
	/// Only digits and upper-case letters are recognised. Anything else yields 0, which is why
	/// callers upper-case first.
	/// </summary>
	private int HexToInt(char hex) {
		switch (hex) {
		case '0': return 0;
		case '1': return 1;
		case '2': return 2;
		case '3': return 3;
		case '4': return 4;
		case '5': return 5;
		case '6': return 6;
		case '7': return 7;
		case '8': return 8;
		case '9': return 9;
		case 'A': return 10;
		case 'B': return 11;
		case 'C': return 12;
		case 'D': return 13;
		case 'E': return 14;
		case 'F': return 15;
		}
		return 0;
	}

	private Color HexToRGB(string color) {
		if (color == string.Empty)
			color = "FFFFFF";
		// After one optional '#' is stripped, at least six characters are needed. An empty string
		// becomes white.
		if (color[0] == '#') {
			color = color.Substring (1);
		}
		// Each pair is high nibble times 16 plus low nibble. "FF8000" gives red 255/255 = 1, green
		// 128/255 ≈ 0.502, and blue 0.
		float red = ((HexToInt(color[1]) + (HexToInt(color[0])*16)) / 255.0f);
		float green = ((HexToInt(color[3]) + (HexToInt(color[2])*16)) / 255.0f);
		float blue = ((HexToInt(color[5]) + (HexToInt(color[4])*16)) / 255.0f);
		return new Color () { r = red, g = green, b = blue, a=1.0f };
	}

	public void LoadFromXML(XmlNodeList Nl) { 
		foreach (XmlNode N in Nl) {
			if (N.Name == "properties") {
				foreach (XmlNode Cn in N.ChildNodes) {
					if (Cn.Name == "property") {
						Digital D = new Digital();
						D.ID = System.Int32.Parse(Cn.Attributes["id"].Value);
						bool Exists = false;
						foreach (Digital E in Digitals) {
							if (E.ID == D.ID) {
								Exists = true;
								break;
							}
						}
						if (!Exists) {                        
							foreach (XmlNode Pn in Cn.ChildNodes) {
								if (Pn.Name == "display") {
									foreach (XmlNode En in Pn.ChildNodes) {
										if (En.Name == "colours") {
											// Substring(1) drops the attribute's first character
											// before upper-casing.
											D.Zero = HexToRGB(En.Attributes["zero"].Value.Substring(1).ToUpper());
											D.One = HexToRGB(En.Attributes["one"].Value.Substring(1).ToUpper());
										}
										if (En.Name == "vering") {
											D.RingMode = System.Int32.Parse(En.Attributes["with"].Value);
										}
									}
								}
							}
							Digitals.Add(D);
						}
					}
				}
			}
		}
	}

}
