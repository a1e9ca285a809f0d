/*
 * Runs the XML node as a nested script and finishes once that script stops playing. The nested
 * script leaves the camera where it ends and does not take camera control.
 */
using UnityEngine;
using System.Xml;

public class SubScriptStep : ScriptStep
{
    public XmlNode Node;

    public ScriptSystem Script;
    
    public override void Begin()
    {
        Script = ScriptSystem.RunSubscript(Node, Parent);
        Script.CameraReturn = ScriptSystem.CameraOnFinish.leave;
        Script.CameraControl = false;
    }

    public override bool AllowChildren()
    {
        return false;
    }

    public override void OnUpdate()
    {
        if (!Script.Playing) { Finished(); }
    }
}
