// Stand-in for the Unity engine: only what the plug-in and its hosts call, and the one rule
// they rest on, that a component's Awake runs once its GameObject is active.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        private bool awoken;

        internal void Wake()
        {
            if (awoken) return;
            awoken = true;
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// A plain constructor call in this stub; Unity creates ScriptableObjects through the
        /// engine and needs no new() constraint.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (active) component.Wake();
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)components.Find(c => c is T);
        }

        public void SetActive(bool value)
        {
            active = value;
            if (active) Array.ForEach(components.ToArray(), c => c.Wake());
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output in this stub, where Unity writes to its log at warning level.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }
    }
}
