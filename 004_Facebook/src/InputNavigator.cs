/*
 * Moves UI focus with Tab through the Selectable navigation graph: Tab goes to the selectable
 * below the current one and Shift+Tab goes to the one above. The EventSystem is cached once in
 * Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputNavigator : MonoBehaviour
{
    EventSystem system;

	// Use this for initialization
	void Start()
    {
        system = EventSystem.current;
    }
    
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            var selectedObject = system.currentSelectedGameObject;

            // Nothing happens when no object is selected.
            if (selectedObject != null)
            {
                Selectable next = null;

                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
                }
                else
                {
                    next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                }

                if (next != null)
                {
                    InputField inputfield = next.GetComponent<InputField>();

                    if (inputfield != null)
                    {
                        // When the target is an input field, a simulated pointer click is sent to
                        // it so that it gets the same handling as a mouse click before it is
                        // selected.
                        inputfield.OnPointerClick(new PointerEventData(system));
                    }

                    system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
                    print(next.name);
                }
            }
        }
    }
}
