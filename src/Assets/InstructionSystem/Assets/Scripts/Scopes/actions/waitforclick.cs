/*
 * Blocking step that waits for any key or a left click, then skips the parent ahead and finishes.
 * After three seconds it fades in the parent UI's next-step image over one second, drawn at half
 * size in the bottom-right corner.
 */
using UnityEngine;

public class waitforclick : ScriptStep
{
    float Timing;
    public override void Begin()
    {
        Blocking = true;
        Timing = Time.time;
    }

    public override void OnUpdate()
    {
        if (Input.anyKeyDown || Input.GetMouseButtonDown(0))
        {
            Parent.SkipAhead();
            Finished();
        }
    }

    public override void OnGUI()
    {
        float Diff = Time.time - Timing;
        if (Diff > 3)
        {
            if (Diff < 4)
            {
                // Alpha is Diff minus 3. For example, at 3.5 seconds the alpha is 0.5.
                GUI.color = new Color(1, 1, 1, (Diff - 3));
            }
            else
            {
                GUI.color = new Color(1, 1, 1, 1);
            }
            // Display Image Here!
            if (Parent.SSUI != null && Parent.SSUI.NextImage != null)
            {
                float w = Parent.SSUI.NextImage.width/2;
                float h = Parent.SSUI.NextImage.height/2;
                // The image sits 10 pixels in from the right and bottom edges.
                GUI.DrawTexture(new Rect(Screen.width - (w+10), Screen.height - (h+10), w, h), Parent.SSUI.NextImage);
            }
            // GUI.color is set back to opaque so the fade does not tint later GUI drawing.
            if (Diff < 4)
            {
                GUI.color = new Color(1, 1, 1, 1);
            }
        }
    }
}
