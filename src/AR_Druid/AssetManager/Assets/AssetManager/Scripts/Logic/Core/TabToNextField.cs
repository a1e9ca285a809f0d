/*
 * Lets the Tab key move focus to the selectable below the current one, following each Selectable's
 * navigation, and simulates a click on input fields so they are ready for text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class TabToNextField : MonoBehaviour {

    EventSystem system;

    // Use this for initialization
    void Start () {
        // Read once, so a later change of the current EventSystem is not picked up.
        system = EventSystem.current;
    }
	
	// Update is called once per frame
	void Update () {

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Debug.Log("Got Tab!");
            // With nothing focused there is no field to move from.
            if (system.currentSelectedGameObject == null)
                return;
            // FindSelectableOnDown returns null at the end of the navigation chain, and Tab then
            // does nothing.
            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (next != null)
            {

                InputField inputfield = next.GetComponent<InputField>();
                // The simulated click starts editing in the field; other selectables are just
                // selected.
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));


            }
        }
    }
}
