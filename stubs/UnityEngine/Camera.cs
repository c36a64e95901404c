// Stand-in for UnityEngine.Camera: holds its settings and does the screen/viewport/world conversions as plain
// projection math from its transform (looking along its +z); Render draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }

    public class Camera : Behaviour
    {
        private Rect viewport = new Rect(0, 0, 1, 1);
        private float? aspectOverride;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public bool layerCullSpherical { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public TransparencySortMode transparencySortMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }

        public Rect rect { get { return viewport; } set { viewport = value; } }

        public Rect pixelRect
        {
            get { return new Rect(viewport.x * ScreenWidth, viewport.y * ScreenHeight, viewport.width * ScreenWidth, viewport.height * ScreenHeight); }
            set { viewport = new Rect(value.x / ScreenWidth, value.y / ScreenHeight, value.width / ScreenWidth, value.height / ScreenHeight); }
        }

        public float aspect { get { return aspectOverride ?? (pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f); } set { aspectOverride = value; } }

        private float ScreenWidth => targetTexture != null ? targetTexture.width : Math.Max(1, Screen.width);
        private float ScreenHeight => targetTexture != null ? targetTexture.height : Math.Max(1, Screen.height);

        // The enabled camera tagged MainCamera in the loaded scenes that draws last (the highest depth; the first of those).
        public static Camera main
        {
            get
            {
                Camera found = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera") && (found == null || c.depth > found.depth)) found = c;
                return found;
            }
        }

        /// <summary>
        /// Here current is always the same as main, unlike Unity, where current is the camera being
        /// rendered at that moment.
        /// </summary>
        public static Camera current => main;

        private Vector3 Position => transform != null ? transform.position : Vector3.zero;
        private Quaternion Rotation => transform != null ? transform.rotation : Quaternion.identity;
        private float HalfHeightAt(float z) { return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360.0); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(Rotation) * (position - Position);
            float hh = HalfHeightAt(local.z);
            if (Math.Abs(hh) < 1e-8f) hh = 1e-8f;
            return new Vector3(local.x / (hh * aspect) * 0.5f + 0.5f, local.y / hh * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeightAt(position.z);
            Vector3 local = new Vector3((position.x * 2f - 1f) * hh * aspect, (position.y * 2f - 1f) * hh, position.z);
            return Position + Rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) { Rect p = pixelRect; return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z); }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width > 0 ? (position.x - p.x) / p.width : 0, p.height > 0 ? (position.y - p.y) / p.height : 0, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, Rotation * Vector3.forward);
            return new Ray(near, near - Position);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        /// <summary>
        /// Render draws nothing and leaves targetTexture as it was, unlike Unity, which renders the
        /// camera's view.
        /// </summary>
        public void Render() { }
        /// <summary>
        /// CopyFrom copies only the settings listed here; eventMask, useOcclusionCulling,
        /// layerCullSpherical, transparencySortMode, targetDisplay and a set aspect stay as they
        /// were. Unity copies all of the camera's settings.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect; targetTexture = other.targetTexture;
        }
    }
}
