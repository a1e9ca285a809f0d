/*
 * Button target that pins or unpins one property through PinList's static methods. Code is the key
 * that unpinning matches on.
 */
using UnityEngine;

public class PinThis : MonoBehaviour {
    public string Code = string.Empty;
    public string PropertyName = string.Empty;
    public string Format = string.Empty;
    public string ARDIID = string.Empty;
    public void PinProperty()
    {
        PinList.AddPin(PropertyName, Code, Format, ARDIID);
    }

    public void UnpinProperty()
    {
       PinList.RemovePin(Code);
    }
}
