// Stand-in for the Unity engine (not the real engine): Component, Behaviour, MonoBehaviour, Transform and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject != null ? _gameObject.transform : null; }
        }

        public T GetComponent<T>()
        {
            return _gameObject != null ? _gameObject.GetComponent<T>() : default(T);
        }
    }

    /// <summary>A component that can be enabled; enabled behaviours of active scene objects get Update.</summary>
    public class Behaviour : Component
    {
        bool _enabled = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    /// <summary>Base of the game's scripts.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; the rest runs in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            return Engine.StartCoroutine(this, routine);
        }

        /// <summary>Stops that very iterator instance, if it runs on this behaviour.</summary>
        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutine(this, routine);
        }
    }

    /// <summary>What StartCoroutine returns.</summary>
    public sealed class Coroutine
    {
        internal bool done;

        internal Coroutine()
        {
        }
    }

    /// <summary>Yielded from a coroutine: resumes it once that much game time has passed.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Position (world space), rotation and parent of a GameObject. Moving a parent does not move its children.</summary>
    public sealed class Transform : Component
    {
        Vector3 _position;
        Quaternion _rotation = Quaternion.identity;
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 position
        {
            get { return _position; }
            set { _position = value; }
        }

        public Quaternion rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public Vector3 forward
        {
            get { return _rotation * new Vector3(0, 0, 1); }
        }

        /// <summary>
        /// The parent transform. A child put under a prefab (an asset) becomes part of that asset; one put
        /// under a scene object becomes a scene object.
        /// </summary>
        public Transform parent
        {
            get { return _parent == null ? null : _parent; }
            set { SetParent(value); }
        }

        void SetParent(Transform value)
        {
            if (ReferenceEquals(value, null) || value.destroyed)
                value = null;
            if (ReferenceEquals(value, _parent))
                return;
            for (var t = value; t != null; t = t._parent)
                if (ReferenceEquals(t, this))
                    return; // would make a cycle
            if (_parent != null)
                _parent.children.Remove(this);
            _parent = value;
            if (value != null)
            {
                value.children.Add(this);
                if (gameObject.isAsset != value.gameObject.isAsset)
                    SetAsset(gameObject, value.gameObject.isAsset);
                if (!gameObject.isAsset)
                    Engine.AwakeTree(gameObject);
            }
        }

        static void SetAsset(GameObject go, bool asset)
        {
            go.isAsset = asset;
            foreach (var child in go.transform.children)
                SetAsset(child.gameObject, asset);
        }
    }
}
