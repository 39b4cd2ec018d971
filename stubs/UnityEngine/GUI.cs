// Stand-in for UnityEngine's immediate-mode GUI. Nothing is drawn: a host or test queues a press of
// the button with a given label, or text for the text field, and the control takes it when it is
// drawn in the next OnGUI. What is not taken in that frame is dropped.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }
    }

    public static class GUILayout
    {
        private static readonly HashSet<string> queuedPresses = new HashSet<string>();
        private static readonly List<string> drawingButtons = new List<string>();
        private static string queuedText;

        /// <summary>
        /// The labels of the buttons drawn in the last frame's OnGUI.
        /// </summary>
        public static IReadOnlyList<string> DrawnButtons { get; private set; } = new List<string>();

        public static void QueuePress(string label)
        {
            queuedPresses.Add(label);
        }

        public static void QueueText(string text)
        {
            queuedText = text;
        }

        public static void Label(string text)
        {
        }

        public static string TextField(string text)
        {
            if (queuedText != null)
            {
                text = queuedText;
                queuedText = null;
            }
            return text;
        }

        public static bool Button(string text)
        {
            drawingButtons.Add(text);
            return queuedPresses.Remove(text);
        }

        internal static void EndFrame()
        {
            DrawnButtons = drawingButtons.ToArray();
            drawingButtons.Clear();
            queuedPresses.Clear();
            queuedText = null;
        }
    }
}
