using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Standard_Assets.Scripts
{
    public static class Extensions
    {
        // The direct child of that name, or null.
        public static GameObject Child(this GameObject gameObject, string name)
        {
            var child = gameObject.transform.Find(name);
            return child ? child.gameObject : null;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        // Adds a listener that removes itself once it has run.
        public static void AddAction(this UnityEvent unityEvent, UnityAction action)
        {
            UnityAction once = null;
            once = () =>
            {
                unityEvent.RemoveListener(once);
                action();
            };
            unityEvent.AddListener(once);
        }
    }
}
