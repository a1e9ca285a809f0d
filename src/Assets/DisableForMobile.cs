/*
 * Holds an inspector-set list of behaviour names as plain strings.
 */
using UnityEngine;

public class DisableForMobile : MonoBehaviour {

    public string[] Behaviours;

	void Start () {

	}
}
