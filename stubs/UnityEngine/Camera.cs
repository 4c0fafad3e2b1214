// Stand-in for the Unity engine API (UnityEngine.Camera), written from the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Projects between world, viewport and screen. The camera looks along +Z of its transform;
    /// viewport and screen origins are bottom-left; a point's z is its distance along the camera's forward.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private float _depth;
        private bool _orthographic;
        private float _orthographicSize = 5f;
        /// <summary>Vertical view angle in degrees, for a perspective camera.</summary>
        private const float FieldOfView = 60f;
        private const float NearClipPlane = 0.3f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject.CompareTag("MainCamera")); }
        }

        /// <summary>The enabled cameras on active objects.</summary>
        public static Camera[] allCameras
        {
            get { return Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled); }
        }

        public float depth { get { return _depth; } set { _depth = value; } }

        public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }

        /// <summary>Half the view's height in world units, for an orthographic camera.</summary>
        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }

        /// <summary>The whole screen.</summary>
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public float aspect { get { return pixelRect.width / pixelRect.height; } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeight(view.z);
            return new Vector3(0.5f + view.x / (2f * halfHeight * aspect), 0.5f + view.y / (2f * halfHeight), view.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeight(position.z);
            var view = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * view;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            Rect rect = pixelRect;
            return new Vector3(rect.x + viewport.x * rect.width, rect.y + viewport.y * rect.height, viewport.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect rect = pixelRect;
            return ViewportToWorldPoint(new Vector3((position.x - rect.x) / rect.width, (position.y - rect.y) / rect.height, position.z));
        }

        /// <summary>From the near plane through the screen point (along forward for an orthographic camera).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            return new Ray(near, _orthographic ? transform.forward : near - transform.position);
        }

        /// <summary>Half the height of the view at the given distance in front of the camera.</summary>
        private float HalfHeight(float distance)
        {
            return _orthographic ? _orthographicSize : distance * Mathf.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
