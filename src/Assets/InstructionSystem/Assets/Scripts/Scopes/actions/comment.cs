/*
 * Persistent step that draws Text in a full-width box at the top or bottom of the screen on every
 * GUI pass. It uses the core object's UI skin when one exists. Finished is called in Begin, so the
 * script continues while the text stays on screen.
 */
using UnityEngine;

public class comment : ScriptStep
{
    public string Text = "";

    public string Position = "top";

    private ScriptSystemUI UI;
    
    public override void Begin()
    {
        UI = DataCore.GetCore().GetComponent<ScriptSystemUI>();
        Persistent = true;
        Finished();
    }

    public override void OnGUI()
    {
        // Empty text draws nothing.
        if (Text == "") { return; }
        if (UI != null)
        {
            GUI.skin = UI.Skin;
        }
        // Any Position other than "top" or "bottom" draws nothing.
        switch (Position)
        {
            case "bottom":
                // The GUI matrix is saved before the UIScaling call and restored after drawing.
                Matrix4x4 SaveMat2 = GUI.matrix;
                ScaleDetails SC2 = UIScaling.Scale(0, 0);
                GUI.Box(new Rect(10, Screen.height - 40, SC2.ScreenWidth - 20, 30), Text);

                GUI.matrix = SaveMat2;
                break;

            case "top":
                Matrix4x4 SaveMat = GUI.matrix;
                ScaleDetails SC = UIScaling.Scale(0, 0);
                GUI.Box(new Rect(-10, 30, SC.ScreenWidth + 20, 30), Text);

                GUI.matrix = SaveMat;
                break;
        }
    }

    public override void Reset()
    {
        
    }
}
