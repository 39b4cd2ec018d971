// Stand-in for the UnityEngine scene objects (Object, GameObject, Component, Behaviour,
// MonoBehaviour, RectTransform) and the inspector attributes. There is no engine here: GameObjects
// are kept in a plain list, and Player sends their components the engine's messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Destroys a GameObject with its components, or one component, sending OnDestroy, or a
        /// texture.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }
                Player.sceneObjects.Remove(gameObject);
            }
            else if (obj is Component component && component.gameObject.components.Remove(component))
            {
                Player.SendMessage(component, "OnDestroy");
            }
            else if (obj is Texture texture)
            {
                Texture.loaded.Remove(texture);
            }
        }

        /// <summary>
        /// The components of type T on the scene's active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Player.sceneObjects.Where(o => o.activeSelf)
                .SelectMany(o => o.components.OfType<T>())
                .ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            Player.sceneObjects.Add(this);
        }

        /// <summary>
        /// Adds the component and sends it Awake, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Player.SendMessage(component, "Awake");
            return component;
        }

        /// <summary>
        /// Finds the first component of type T, an interface included.
        /// </summary>
        public bool TryGetComponent<T>(out T component)
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class RectTransform : Component
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
