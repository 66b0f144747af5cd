/*
 * A trigger volume that tells whatever enters or leaves it by messaging the collider's root
 * object, passing itself so receivers can read the shadow texture and matrix. With no render
 * assigned, the getters fall back to null and identity.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Effects/GlobalShadowTrigger")]
public class GlobalShadowTrigger : MonoBehaviour
{
    [SerializeField]
    private GlobalShadowRender m_shadowRender;

    public Texture2D GetShadowTexture()
    {
        if (m_shadowRender != null)
        {
            return m_shadowRender.shadowTexture;
        }
        return null;
    }

    public Matrix4x4 GetShadowMatrix()
    {
        if (m_shadowRender != null)
        {
            return m_shadowRender.shadowMatrix;
        }
        return Matrix4x4.identity;
    }

    private void OnTriggerEnter(Collider other)
    {
        other.transform.root.SendMessage("OnShadowTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
    }

    private void OnTriggerExit(Collider other)
    {
        other.transform.root.SendMessage("OnShadowTriggerExit", this, SendMessageOptions.DontRequireReceiver);
    }
}
