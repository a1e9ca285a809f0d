// Stand-in for Unity Standard Assets' CharacterMotor: plain movement of its transform, no collisions or gravity. Not the Standard Assets' code.
using UnityEngine;

public class CharacterMotor : MonoBehaviour
{
	// Wanted direction of movement in world space (length up to 1 for full speed).
	public Vector3 inputMoveDirection = Vector3.zero;
	public CharacterMotorMovement movement = new CharacterMotorMovement();

	Vector3 velocity = Vector3.zero;

	public void SetVelocity(Vector3 v) { velocity = v; }

	void Update()
	{
		transform.position = transform.position + (inputMoveDirection * movement.maxSpeed + velocity) * Time.deltaTime;
	}
}
