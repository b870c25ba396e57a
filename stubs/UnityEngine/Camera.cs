// Stand-in for UnityEngine.Camera (Unity engine): projection data and screen <-> world mapping for orthographic and perspective cameras.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged (or named) MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in EngineLoop.cameras)
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.go.tag == "MainCamera" || c.name == "MainCamera" || c.name == "Main Camera") return c;
                    first ??= c;
                }
                // Unity looks at the MainCamera tag alone and gives null when no enabled camera
                // has it; the name match and this fallback belong to the stub.
                return first;
            }
        }

        float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => rect.width * TargetWidth / (rect.height * TargetHeight);
        float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float vx = (position.x / TargetWidth - rect.x) / rect.width * 2f - 1f, vy = (position.y / TargetHeight - rect.y) / rect.height * 2f - 1f;
            Quaternion r = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + r * new Vector3(vx * orthographicSize * aspect, vy * orthographicSize, nearClipPlane), r * Vector3.forward);
            Vector3 d = r * new Vector3(vx * TanHalfFov * aspect, vy * TanHalfFov, 1f);
            return new Ray(transform.position + d * nearClipPlane, d);
        }

        // x and y in pixels, z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographic ? orthographicSize : l.z * TanHalfFov, vx = l.x / (h * aspect), vy = l.y / h;
            return new Vector3((rect.x + (vx + 1f) * 0.5f * rect.width) * TargetWidth, (rect.y + (vy + 1f) * 0.5f * rect.height) * TargetHeight, l.z);
        }
    }
}
