// Stand-in for Unity's Camera, Light and RenderSettings (stubs/UnityEngine): settings are kept, the view and projection
// matrices and the screen/viewport/world conversions are computed for real from the transform (Unity's left-handed
// conventions, OpenGL-style camera space looking down -Z). Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    [System.Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        // Unity's static callbacks; Render() fires them for the camera it renders.
        public static CameraCallback onPreCull;
        public static CameraCallback onPostRender;

        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_Depth;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] int m_EventMask = -1;
        [SerializeField] DepthTextureMode m_DepthTextureMode;
        [SerializeField] RenderTexture m_TargetTexture;
        [SerializeField] Shader m_ReplacementShader;
        [SerializeField] string m_ReplacementTag = "";
        [SerializeField] float m_Aspect;
        [SerializeField] bool m_CustomAspect;

        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        // The enabled cameras, those drawing to the screen before those drawing into a texture, as Unity lists them.
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.targetTexture != null).ToArray(); } }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public int eventMask { get { return m_EventMask; } set { m_EventMask = value; } }
        public DepthTextureMode depthTextureMode { get { return m_DepthTextureMode; } set { m_DepthTextureMode = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        // Until set, the aspect follows the pixel rectangle, as in Unity.
        public float aspect
        {
            get { return m_CustomAspect ? m_Aspect : (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); }
            set { m_Aspect = value; m_CustomAspect = true; }
        }

        public int pixelWidth { get { return Mathf.RoundToInt(PixelRect().width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(PixelRect().height); } }

        // The camera's share of its target: the target texture if it has one, the screen otherwise.
        Rect PixelRect()
        {
            float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
            float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
            float xMin = Mathf.Clamp01(m_Rect.xMin), yMin = Mathf.Clamp01(m_Rect.yMin);
            float xMax = Mathf.Clamp01(m_Rect.xMax), yMax = Mathf.Clamp01(m_Rect.yMax);
            return new Rect(xMin * w, yMin * h, (xMax - xMin) * w, (yMax - yMin) * h);
        }

        // World to camera space: the transform without scale, with Z flipped (camera space looks down -Z).
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!m_Orthographic) return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
                float halfWidth = m_OrthographicSize * aspect;
                return Matrix4x4.Ortho(-halfWidth, halfWidth, -m_OrthographicSize, m_OrthographicSize, m_NearClipPlane, m_FarClipPlane);
            }
        }

        // Viewport: (0,0) bottom-left to (1,1) top-right of the camera's rect; z is the depth in world units in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = PixelRect();
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = PixelRect();
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        // Rays start on the near plane and go through the point, as in Unity.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 toWorld = worldToCameraMatrix.inverse;
            Vector3 near = toWorld.MultiplyPoint3x4(ViewportToView(position, m_NearClipPlane));
            Vector3 far = toWorld.MultiplyPoint3x4(ViewportToView(position, m_NearClipPlane + 1f));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        // The camera-space point at the given depth in front of the camera under a viewport position.
        Vector3 ViewportToView(Vector3 viewport, float distance)
        {
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            if (m_Orthographic) return new Vector3(x * m_OrthographicSize * aspect, y * m_OrthographicSize, -distance);
            float halfHeight = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector3(x * halfHeight * aspect, y * halfHeight, -distance);
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            m_ReplacementShader = shader;
            m_ReplacementTag = replacementTag;
        }

        // Copies every camera setting, and the other camera's position, rotation and layer, as Unity does.
        public void CopyFrom(Camera other)
        {
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_Depth = other.m_Depth;
            m_Rect = other.m_Rect;
            m_ClearFlags = other.m_ClearFlags;
            m_BackgroundColor = other.m_BackgroundColor;
            m_CullingMask = other.m_CullingMask;
            m_EventMask = other.m_EventMask;
            m_DepthTextureMode = other.m_DepthTextureMode;
            m_TargetTexture = other.m_TargetTexture;
            m_ReplacementShader = other.m_ReplacementShader;
            m_ReplacementTag = other.m_ReplacementTag;
            m_Aspect = other.m_Aspect;
            m_CustomAspect = other.m_CustomAspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        // Draws nothing; runs the camera's callbacks as a real render would.
        public void Render()
        {
            // Unity fires Camera.onPreRender between onPreCull and onPostRender. This stub has no
            // onPreRender, so a render here runs only these two callbacks.
            onPreCull?.Invoke(this);
            onPostRender?.Invoke(this);
        }
    }

    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        [SerializeField] LightShadows m_Shadows = LightShadows.None;

        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
    }

    public static class RenderSettings
    {
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
    }
}
