/*
 * Shows the panel only while its m_iId matches the current control id, read from PlayerPrefs at
 * start and afterwards from the change event.
 */
using UnityEngine;

namespace UI
{
    public class ControlsPanel : MonoBehaviour
    {
        public int m_iId = 0;

        void Start()
        {
            int iControlId = PlayerPrefs.GetInt(Core.GameSettings.PlayerPrefs_ControlId, 0);
            gameObject.SetActive(m_iId == iControlId);

            // The handler stays subscribed while the panel is inactive, so it can reactivate the
            // panel.
            Core.Game.Instance.OnChangeControlsMode += OnChangeControlsMode;
        }

        void OnDestroy()
        {
            Core.Game.Instance.OnChangeControlsMode -= OnChangeControlsMode;
        }

        void OnChangeControlsMode(int iId)
        {
            gameObject.SetActive(m_iId == iId);
        }
    }
}
