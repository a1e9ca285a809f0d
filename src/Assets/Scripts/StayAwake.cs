using UnityEngine;

/// <summary>
/// Disables the device sleep timeout so the display never dims or locks.
/// </summary>
public class StayAwake : MonoBehaviour {
  void Start () {
    // Always display
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
  }
  // Update is called once per frame
  void Update () {
  }
}
