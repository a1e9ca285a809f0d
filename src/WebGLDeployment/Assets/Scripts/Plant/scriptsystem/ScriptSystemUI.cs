/*
 * Holds inspector-set assets; ScriptSystem applies Skin in OnGUI.
 */
using UnityEngine;

public class ScriptSystemUI : MonoBehaviour
{
    public GUISkin Skin;
    public Texture2D Black;
    public Texture2D NextImage;
    public MovieTexture[] Movies;
}
