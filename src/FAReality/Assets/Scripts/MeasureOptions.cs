/*
 * Holds two integer fields. Both handler methods have empty bodies.
 */
using UnityEngine;

public class MeasureOptions : MonoBehaviour {
	public int Property = 0;
	public int Asset = 0;
	public void PinProperty() {

	}
	
	public void DisplayProperty() {
	}
}
