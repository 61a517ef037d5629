using UnityEngine;
using UnityEngine.EventSystems;

//only used to check why the current selected game object when pressing A button
public class CheckCurrentSelectedGO : MonoBehaviour
{
    void Update()
    {
        // EventSystem.current must exist, otherwise this throws on any key press.
        if (Input.anyKeyDown)
            Debug.LogError("test : " + EventSystem.current.currentSelectedGameObject);
    }
}
