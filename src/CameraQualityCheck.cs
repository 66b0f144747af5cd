/*
 * Switches a projector object on or off from the stored render-quality setting and, when that
 * setting allows it, samples the smoothed frame rate every 5 s after a 2 s delay.
 */
using UnityEngine;

public class CameraQualityCheck : MonoBehaviour
{
    private int m_quality;
    public Transform m_projector;
    private bool m_showShadows;

    private void Start()
    {
        UpdateQuality();
        // The check is scheduled only here, so a later UpdateQuality call changes m_showShadows
        // but never starts or cancels it.
        if (m_showShadows)
        {
            InvokeRepeating("CheckShadows", 2f, 5f);
        }
    }

    public void UpdateQuality()
    {
        m_quality = PlayerPrefs.GetInt(Core.GameSettings.PlayerPrefs_RenderQuality, Core.GameSettings.GetDefaultRenderQuality());
        if (m_quality == 2)
        {
            m_projector.gameObject.SetActive(false);
            m_showShadows = false;
        }
        else
        {
            m_projector.gameObject.SetActive(true);
            m_showShadows = true;
        }
    }

    private void CheckShadows()
    {
        float fps = 1f / Time.smoothDeltaTime;
        if (fps < 20f)
        {
            m_projector.gameObject.SetActive(false);
        } 
        else if (fps > 30f && m_showShadows)
        {
            m_projector.gameObject.SetActive(true);
        }
    }
}
