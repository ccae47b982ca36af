// Stand-in for the Unity engine (not the real engine): GameObject, the holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        /// <summary>True for a prefab (an asset): not in the scene, gets no messages.</summary>
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool keepOnLoad;
        [NonSerialized] internal bool activeSelf = true;

        /// <summary>Creates an active GameObject in the scene with a Transform and the given components.</summary>
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            if (components != null)
                foreach (var type in components)
                    AddComponent(type);
        }

        internal GameObject(string name, bool asset)
        {
            _name = name ?? "";
            isAsset = asset;
            _transform = (Transform)AddComponentRaw(typeof(Transform));
        }

        public Transform transform
        {
            get { return _transform; }
        }

        /// <summary>Active itself and all its parents.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelf)
                    return false;
                var parent = _transform != null ? _transform._parent : null;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool isStatic { get; set; }

        public int layer { get; set; }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
                Engine.AwakeTree(this);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (!c.destroyed && c is T match)
                    return match;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components)
                if (!c.destroyed && c is T match)
                    found.Add(match);
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds a component (its RequireComponent types first, when missing). It gets Awake at once
        /// when this object is active in the scene.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
                throw new ArgumentException("AddComponent needs a Component type, got " + componentType);
            if (componentType.IsAbstract)
                throw new ArgumentException("Cannot add an abstract component type: " + componentType);
            if (componentType == typeof(Transform))
                return _transform;

            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var required = req.requiredType;
                if (required == null || required.IsAbstract || !typeof(Component).IsAssignableFrom(required))
                    continue;
                if (!HasComponent(required))
                    AddComponent(required);
            }

            var component = AddComponentRaw(componentType);
            Serialization.FillEmptyCollections(component);
            if (component is Behaviour b)
                Engine.TryAwake(b);
            return component;
        }

        bool HasComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return true;
            return false;
        }

        /// <summary>Creates and attaches a component without RequireComponent handling or messages.</summary>
        internal Component AddComponentRaw(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component._gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>The first active GameObject in the scene with that name, or null.</summary>
        public static GameObject Find(string name)
        {
            foreach (var o in Engine.Snapshot())
                if (o is GameObject go && !go.destroyed && go._name == name && Engine.IsLiveInScene(go))
                    return go;
            return null;
        }
    }
}
