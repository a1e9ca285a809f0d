/*
 * Flips the option list between shown and hidden on each call to ShowOptionList.
 */
using UnityEngine;

public class ShowOptions : MonoBehaviour {


    public GameObject OptionList;
    public void ShowOptionList()
    {
        if(OptionList.activeSelf)
            OptionList.SetActive(false);
        else OptionList.SetActive(true);

    }
}
