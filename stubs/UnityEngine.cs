// Stand-in for Unity's UnityEngine: the members that are called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// OnDestroy is sent at once and nothing is removed, unlike Unity, which destroys the
        /// object and its components after the current frame.
        /// </summary>
        public static void Destroy(GameObject obj) => obj.components.ForEach(c => c.Send("OnDestroy"));
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.Send("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name => gameObject.name;

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }

        public Transform root => parent == null ? this : parent.root;
    }

    public class MonoBehaviour : Component
    {
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
