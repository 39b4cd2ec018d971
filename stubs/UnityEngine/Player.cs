// Stand-in for the engine's player loop, which has no public API in Unity: hosts and tests call
// RunFrame to send the scene's components Start (once), Update and OnGUI, Quit to send
// OnApplicationQuit, and Unload to destroy the whole scene and the textures not destroyed yet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();

        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly Queue<Action> mainThreadActions = new Queue<Action>();
        private static Thread mainThread;

        /// <summary>
        /// False on any thread but the one that runs the frames.
        /// </summary>
        internal static bool IsMainThread => mainThread == null || mainThread == Thread.CurrentThread;

        /// <summary>
        /// Runs an action on the main thread at the start of the next frame, as engine callbacks
        /// such as a finished Remote Config fetch are delivered.
        /// </summary>
        public static void Post(Action action)
        {
            lock (mainThreadActions)
            {
                mainThreadActions.Enqueue(action);
            }
        }

        /// <summary>
        /// One frame: posted actions, then Start for components not started yet, then Update,
        /// then OnGUI, to the components of active GameObjects in the order they were added.
        /// </summary>
        public static void RunFrame()
        {
            mainThread = Thread.CurrentThread;
            Action[] actions;
            lock (mainThreadActions)
            {
                actions = mainThreadActions.ToArray();
                mainThreadActions.Clear();
            }
            foreach (Action action in actions)
            {
                Invoke(action);
            }

            foreach (Component component in ActiveComponents())
            {
                if (started.Add(component))
                {
                    SendMessage(component, "Start");
                }
            }
            foreach (Component component in ActiveComponents())
            {
                SendMessage(component, "Update");
            }
            foreach (Component component in ActiveComponents())
            {
                SendMessage(component, "OnGUI");
            }
            GUILayout.EndFrame();
        }

        public static void Quit()
        {
            foreach (Component component in sceneObjects.SelectMany(o => o.components).ToArray())
            {
                SendMessage(component, "OnApplicationQuit");
            }
        }

        /// <summary>
        /// Destroys every GameObject, sending OnDestroy, and every texture, and drops what was
        /// waiting for a frame.
        /// </summary>
        public static void Unload()
        {
            foreach (GameObject gameObject in sceneObjects.ToArray())
            {
                Object.Destroy(gameObject);
            }
            Texture.loaded.Clear();
            started.Clear();
            lock (mainThreadActions)
            {
                mainThreadActions.Clear();
            }
            GUILayout.EndFrame();
        }

        private static Component[] ActiveComponents()
        {
            return sceneObjects.Where(o => o.activeSelf).SelectMany(o => o.components).ToArray();
        }

        /// <summary>
        /// Calls the parameterless method of that name, private ones included, as Unity finds its
        /// messages. An exception is logged and the frame goes on; so is one from an async Start.
        /// </summary>
        internal static void SendMessage(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                return;
            }
            Invoke(() =>
            {
                if (method.Invoke(component, null) is Task task)
                {
                    task.ContinueWith(t => Debug.LogError(t.Exception.ToString()), TaskContinuationOptions.OnlyOnFaulted);
                }
            });
        }

        private static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError((e is TargetInvocationException ? e.InnerException : e).ToString());
            }
        }
    }
}
