/*
 * Contract for a switchable controller that can be synced, aimed at a Vector3 point or given a
 * Quaternion rotation.
 */
using UnityEngine;

public interface IControlMethod {

	void DisableController();
	void EnableController();
	void Sync();
	void LookAt(Vector3 V);
	void SetRotation(Quaternion Q);
}
