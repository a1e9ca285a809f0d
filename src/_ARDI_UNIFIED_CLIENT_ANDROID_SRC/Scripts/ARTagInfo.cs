using UnityEngine;

/// <summary>
/// ARTagInfo is used to store information about a specific instance of an AR Marker, most notably which ARDIID
/// this instance of a marker represents.
/// </summary>
public class ARTagInfo : MonoBehaviour
{
    /// <summary>
    /// The ARDI ID to be used to connect to a specific ARDI Asset "personality"
    /// </summary>
    public string ARDIID = string.Empty;

    /// <summary>
    /// The Marker ID to be used to reference the database for images and meta data
    /// </summary>
    public int MarkerID = 0;

    public bool Fake = false;
}
