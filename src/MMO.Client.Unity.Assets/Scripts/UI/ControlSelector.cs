/*
 * Stores the chosen control scheme id in PlayerPrefs and moves the selector marker onto that
 * scheme's button. It then raises the game's control-mode change event so that panels can follow
 * the new choice.
 */
using UnityEngine;

namespace UI
{
    public class ControlSelector : MonoBehaviour
    {		
		public UnityEngine.UI.Button[] m_arButtons;
        public Transform m_selector;

        public void OnSelect(int iId)
        {
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_ControlId, iId);
            PlayerPrefs.Save();

            UpdateControls();
        }

        // Use this for initialization
        void Start()
        {
            UpdateControls();
        }

        void UpdateControls()
        {
            int iControlId = PlayerPrefs.GetInt(Core.GameSettings.PlayerPrefs_ControlId, 0);
            // The stored id, 0 by default, is used as an index into m_arButtons, so it must lie
            // within the array.
            m_selector.position = m_arButtons[iControlId].transform.position;

            if (Core.Game.Instance.OnChangeControlsMode != null)
            {
                Core.Game.Instance.OnChangeControlsMode(iControlId);
            }
        }

		// Update is called once per frame
		void Update () 
		{
			
		}
    }
}
