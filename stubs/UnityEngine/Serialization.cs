// Stand-in for the Unity engine (not the real engine): the serializer's part — empty collections for
// serialized fields, Instantiate's copying, and setting fields from data (Host.Apply).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        /// <summary>A field of a game type that the serializer keeps: public or [SerializeField], not [NonSerialized].</summary>
        static bool IsSerialized(FieldInfo f)
        {
            // The field's type is not checked, so a public Dictionary, or a field whose class
            // lacks [Serializable], counts as serialized here; Unity's serializer skips such
            // fields.
            return !f.IsStatic && !f.IsInitOnly && !IsNonSerialized(f) && !f.IsLiteral
                && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        static bool IsNonSerialized(FieldInfo f)
        {
            return f.IsDefined(typeof(NonSerializedAttribute), false);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>Null serialized fields of array or List type (on game types) become empty ones.</summary>
        internal static void FillEmptyCollections(object target)
        {
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsEngineType(t))
                    continue;
                foreach (var f in t.GetFields(Declared))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null)
                        continue;
                    if (f.FieldType.IsArray && f.FieldType.GetArrayRank() == 1)
                        f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (IsList(f.FieldType))
                        f.SetValue(target, Activator.CreateInstance(f.FieldType));
                }
            }
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
                return CloneGameObject(go, position, rotation, out _);
            if (original is Component c)
            {
                Dictionary<Object, Object> map;
                CloneGameObject(c.gameObject, position, rotation, out map);
                return map[c];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            copy._name = original._name + "(Clone)";
            if (copy is ScriptableObject)
                Engine.Send(copy, "OnEnable");
            return copy;
        }

        static GameObject CloneGameObject(GameObject original, Vector3? position, Quaternion? rotation, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CreateTree(original, null, map);
            root._name = original._name + "(Clone)";

            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);

            if (position.HasValue)
            {
                var delta = position.Value - original.transform.position;
                foreach (var pair in map)
                    if (pair.Value is Transform t)
                        t.position = t.position + delta;
            }
            if (rotation.HasValue)
                root.transform.rotation = rotation.Value;

            Engine.AwakeTree(root);
            return root;
        }

        static GameObject CreateTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original._name, false);
            copy.activeSelf = original.activeSelf;
            copy.layer = original.layer;
            copy.isStatic = original.isStatic;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components)
                if (!c.destroyed && !(c is Transform))
                    map[c] = copy.AddComponentRaw(c.GetType());
            if (parent != null)
            {
                copy.transform._parent = parent;
                parent.children.Add(copy.transform);
            }
            foreach (var child in original.transform.children.ToArray())
                if (!child.destroyed)
                    CreateTree(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>
        /// Copies field values: all state of engine types (but [NonSerialized] fields), only serialized fields
        /// of game types. References to copied objects are remapped to their copies.
        /// </summary>
        static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(Declared))
                {
                    if (engine ? IsNonSerialized(f) || f.IsInitOnly : !IsSerialized(f))
                        continue;
                    f.SetValue(target, CloneValue(f.GetValue(source), map));
                }
            }
            if (source is Animation animation)
                ((Animation)target).CopyClipsFrom(animation);
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
                return null;
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is Array array && array.Rank == 1)
            {
                var element = array.GetType().GetElementType();
                if (element.IsPrimitive)
                    return array.Clone();
                var copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (IsList(value.GetType()))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in (IList)value)
                    copy.Add(CloneValue(item, map));
                return copy;
            }
            // Any other value comes back unchanged, so a reference-type field of the clone shares
            // its object with the original. Unity's Instantiate gives the clone its own copy of a
            // [Serializable] class instance.
            return value;
        }

        // ---- Host.Apply ----

        internal static object Apply(object target, object fields)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (fields == null)
                return target;
            foreach (var p in fields.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0)
                    continue;
                var f = FindField(target.GetType(), p.Name);
                if (f == null)
                    throw new ArgumentException(target.GetType().FullName + " has no field named " + p.Name + ".");
                f.SetValue(target, Convert(p.GetValue(fields), f.FieldType));
            }
            return target;
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Declared);
                if (f != null && !f.IsStatic)
                    return f;
            }
            return null;
        }

        /// <summary>Converts a value for a field or parameter: numbers and enums.</summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return Convert(value, underlying);
            if (type.IsEnum)
                return Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new ArgumentException("Cannot use a " + value.GetType().FullName + " as a " + type.FullName + ".");
        }
    }
}
