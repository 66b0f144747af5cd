/*
 * Holds a shadow texture and a matrix that maps world positions into that texture's 0-to-1 UV
 * space, built from the attached orthographic camera's view and size. The matrix is computed once
 * in Awake, so camera changes after that are not reflected.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("Scripts/Effects/GlobalShadowRender")]
public class GlobalShadowRender : MonoBehaviour
{
    public enum TextureSize
    {
        Size64 = 64,
        Size128 = 128,
        Size256 = 256,
        Size512 = 512,
        Size1024 = 1024,
        Size2048 = 2048,
        Size4096 = 4096,
    }

    [SerializeField]
    private Shader m_renderShadowShader;
    [SerializeField]
    private Texture2D m_shadowTexture;
    private Matrix4x4 m_shadowMatrix;
    [SerializeField]
    private Color m_shadowColor = Color.black;
    [SerializeField]
    private TextureSize m_shadowSize = TextureSize.Size1024;

    public int shadowSize
    {
        get { return (int)m_shadowSize; }
    }

    public Texture2D shadowTexture
    {
        get { return m_shadowTexture; }
        set { m_shadowTexture = value; }
    }

    public Matrix4x4 shadowMatrix
    {
        get { return m_shadowMatrix; }
    }

    private static Matrix4x4 CalculateUVProjectionMatrix(Camera cam)
    {
        // Scaling by 0.5 and then offsetting by 0.5 maps the clip range -1..1 to UV 0..1; for
        // example, x = -1 gives 0 and x = 1 gives 1.
        Matrix4x4 uvScaleBias = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.identity, Vector3.one * 0.5f);
        float near = cam.nearClipPlane;
        float far = cam.farClipPlane;
        float halfWidth = cam.orthographicSize;
        float halfHeight = cam.orthographicSize;

        Matrix4x4 projection = new Matrix4x4();
        projection.SetRow(0, new Vector4(1f / halfWidth, 0f, 0f, 0f));
        projection.SetRow(1, new Vector4(0f, 1f / halfHeight, 0f, 0f));
        // The depth row has no translation term, so z is only scaled by the clip range and not
        // shifted by the near plane.
        projection.SetRow(2, new Vector4(0f, 0f, -2f / (far - near), 0f));
        projection.SetRow(3, new Vector4(0f, 0f, 0f, 1f));
        return uvScaleBias * projection;
    }

    private Matrix4x4 CalcShadowMatrix()
    {
        Camera cam = GetComponent<Camera>();
        return CalculateUVProjectionMatrix(cam) * cam.worldToCameraMatrix;
    }

    private void Awake()
    {
        m_shadowMatrix = CalcShadowMatrix();
    }
}
