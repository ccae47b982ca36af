// Stand-in for the Unity engine (not the real engine): Camera projection (no rendering) and Renderer.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A camera placed by its transform. Screen (0,0) is the bottom left; right = rotation * (1,0,0),
    /// up = rotation * (0,1,0).
    /// </summary>
    public class Camera : Behaviour
    {
        float _fieldOfView = 60f;
        bool _orthographic;
        float _orthographicSize = 5f;
        float _nearClipPlane = 0.3f;
        float _farClipPlane = 1000f;

        /// <summary>The first enabled camera on an active scene object, or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var o in Engine.Snapshot())
                    if (o is Camera cam && !cam.destroyed && cam.enabled && Engine.IsLiveInScene(cam.gameObject))
                        return cam;
                return null;
            }
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get { return _fieldOfView; } set { _fieldOfView = value; } }
        public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }
        /// <summary>Half the view's height in world units, when orthographic.</summary>
        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }
        public float farClipPlane { get { return _farClipPlane; } set { _farClipPlane = value; } }

        /// <summary>Screen.width / Screen.height.</summary>
        public float aspect
        {
            get { return Screen.width / (float)Screen.height; }
        }

        /// <summary>The ray through a screen point; it starts on the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var t = transform;
            var forward = t.forward;
            if (_orthographic)
                return new Ray(OrthoPoint(position, _nearClipPlane), forward);
            var dir = PerspectiveDirection(position);
            return new Ray(t.position + dir * _nearClipPlane, dir);
        }

        /// <summary>The world point at the screen point, position.z units along the camera's forward.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            if (_orthographic)
                return OrthoPoint(position, position.z);
            return transform.position + PerspectiveDirection(position) * position.z;
        }

        void Normalized(Vector3 screen, out float nx, out float ny)
        {
            nx = 2f * screen.x / Screen.width - 1f;
            ny = 2f * screen.y / Screen.height - 1f;
        }

        /// <summary>World-space direction whose forward component is 1.</summary>
        Vector3 PerspectiveDirection(Vector3 screen)
        {
            float nx, ny;
            Normalized(screen, out nx, out ny);
            float tan = (float)Math.Tan(_fieldOfView * Math.PI / 360.0);
            var rot = transform.rotation;
            return rot * new Vector3(nx * tan * aspect, ny * tan, 1f);
        }

        Vector3 OrthoPoint(Vector3 screen, float depth)
        {
            float nx, ny;
            Normalized(screen, out nx, out ny);
            var rot = transform.rotation;
            return transform.position + rot * new Vector3(nx * _orthographicSize * aspect, ny * _orthographicSize, depth);
        }
    }

    public class Renderer : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
}
