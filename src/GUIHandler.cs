/*
 * On each IMGUI pass, draws every listed object that has an IGUIHandlable component, in list
 * order, inside a group offset 200 pixels from the top-left corner.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIHandler : MonoBehaviour
{
    public List<GameObject> guiElements;

    void OnGUI()
    {
        GUI.BeginGroup(new Rect(200, 200, Screen.width - 200, Screen.height - 200));
        foreach (GameObject element in guiElements)
        {
            if (element.TryGetComponent<IGUIHandlable>(out IGUIHandlable itf))
            {
                itf.GUIDraw();
            }
        }
        GUI.EndGroup();
    }
}
