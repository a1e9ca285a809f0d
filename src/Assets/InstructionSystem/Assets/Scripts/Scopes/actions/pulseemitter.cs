/*
 * Turns on emission of the named object's particle system and finishes at once, without calling
 * Play.
 */
using UnityEngine;

public class pulseemitter : ScriptStep
{
    public string Target;

    public override void Begin()
    {
        GameObject GO = Parent.GetObjectByName(Target);

        ParticleSystem PS = GO.GetComponent<ParticleSystem>();
        PS.enableEmission = true;
        Finished();
    }
}
