/*
 * Notifies DynamicServerSource with its own GameObject when that object is destroyed.
 */
using UnityEngine;

public class DynamicDataUser : MonoBehaviour
{
    void OnDestroy()
    {
        DynamicServerSource.ObjectDestroyed(gameObject);
    }
}
