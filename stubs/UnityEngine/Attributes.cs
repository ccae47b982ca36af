// Stand-in for the Unity engine (not the real engine): the attributes scripts put on their types, fields and methods.
using System;

namespace UnityEngine
{
    /// <summary>Makes a non-public field serialized (copied by Instantiate, filled by the serializer).</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class AddComponentMenu : Attribute
    {
        readonly string menuName;

        public AddComponentMenu(string menuName)
        {
            this.menuName = menuName;
        }

        internal string MenuName { get { return menuName; } }
    }

    /// <summary>Adding the component first adds the required one when the GameObject lacks it.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type requiredType;

        public RequireComponent(Type requiredComponent)
        {
            requiredType = requiredComponent;
        }
    }

    /// <summary>Awake, Start and Update run in edit mode too (Application.isPlaying == false).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Marks a method that NetworkView.RPC can call.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public sealed class RPC : Attribute
    {
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
