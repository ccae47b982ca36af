// Stand-in for the Unity engine (not the real engine): Object, ScriptableObject and Texture2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of everything the engine tracks. A destroyed object compares equal to null.</summary>
    public class Object
    {
        [NonSerialized] internal string _name = "";
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool destroying;

        public Object()
        {
            Engine.Register(this);
        }

        public string name
        {
            get
            {
                if (this is Component c)
                    return c.gameObject != null ? c.gameObject.name : _name;
                return _name;
            }
            set
            {
                if (this is Component c && c.gameObject != null)
                    c.gameObject.name = value;
                else
                    _name = value;
            }
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
                return this == o;
            return other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroys the object at the end of the current frame (or of the next one, outside a frame).</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            Engine.DestroyLater(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
                return;
            Engine.DestroyNow(obj, true);
        }

        /// <summary>Keeps the object's GameObject (and its children) across Application.LoadLevel.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // Any GameObject is flagged here, child or root; Unity's DontDestroyOnLoad only works
            // on root GameObjects (or components on them) and warns for others.
            if (target is GameObject go)
                go.keepOnLoad = true;
            else if (target is Component c && c.gameObject != null)
                c.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Serialization.Instantiate(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Serialization.Instantiate(original, position, rotation);
        }

        /// <summary>Every live object: assets, prefabs and their components, scene objects.</summary>
        public static Object[] FindObjectsOfTypeIncludingAssets(Type type)
        {
            var found = new List<Object>();
            foreach (var o in Engine.Snapshot())
                if (!o.destroyed && type.IsInstanceOfType(o))
                    found.Add(o);
            return ToTypedArray(found, type);
        }

        /// <summary>Objects and components of active GameObjects in the scene.</summary>
        public static Object[] FindSceneObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var o in Engine.Snapshot())
            {
                if (o.destroyed || !type.IsInstanceOfType(o))
                    continue;
                GameObject go = o as GameObject ?? (o as Component)?.gameObject;
                if (go != null && Engine.IsLiveInScene(go))
                    found.Add(o);
            }
            return ToTypedArray(found, type);
        }

        static Object[] ToTypedArray(List<Object> items, Type type)
        {
            Type element = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
            var array = (Object[])Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++)
                array[i] = items[i];
            return array;
        }
    }

    /// <summary>A data asset. OnEnable is sent when it is created or loaded.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Only OnEnable is sent to the new asset here; Unity's CreateInstance calls Awake on
            // it before OnEnable.
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.FillEmptyCollections(asset);
            Engine.Send(asset, "OnEnable");
            return asset;
        }
    }

    /// <summary>
    /// Empty in this stub: none of the size, format or pixel members of Unity's Texture2D exist.
    /// </summary>
    public class Texture2D : Object
    {
    }
}
