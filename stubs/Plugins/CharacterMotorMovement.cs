// Stand-in for Unity Standard Assets' CharacterMotorMovement: the motor's movement settings. Not the Standard Assets' code.
using System;

[Serializable]
public class CharacterMotorMovement
{
	public float maxSpeed = 10f;
	public float gravity = 10f; // kept for the callers; the stand-in has no ground, so it does not fall.
}
