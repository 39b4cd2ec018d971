// Stand-in for UnityEngine.Events, UnityEngine.UI and TextMeshPro: the components keep their values
// and listeners; there is no layout or drawing. A host presses a button by invoking its onClick.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        /// <summary>
        /// Calls the listeners present when it starts, so one may add or remove others.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        private bool isInteractable = true;

        public UnityEvent onClick { get; } = new UnityEvent();

        /// <summary>
        /// Off the main thread Unity raises an error here; the stand-in logs that error and keeps
        /// the value, so a host goes on.
        /// </summary>
        public bool interactable
        {
            get { return isInteractable; }
            set
            {
                if (!Player.IsMainThread)
                {
                    Debug.LogError("UnityException: set_interactable can only be called from the main thread.");
                }
                isInteractable = value;
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// There is no layout to rebuild.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
