/*
 * Switches the clan window between its top-clans and my-clan pages and opens the create-clan
 * dialog. Each time the window is enabled, it returns to the top-clans page. It then uses the
 * client's ClanId to enable either the my-clan button or the create button, never both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Clan
{
	public class ClanDlg : MonoBehaviour
    {
        public Transform m_topClansPage;
        public Transform m_myClanPage;

        public Button m_myClanBtn;
        public Button m_createClanBtn;

        public Transform m_createClanDlg;

		public void OnPressExit()
		{
            gameObject.SetActive(false);
        }

        public void OnPressCreateClan()
        {
            m_createClanDlg.gameObject.SetActive(true);
        }

        public void OnPressMyClan()
        {
            m_topClansPage.gameObject.SetActive(false);
            m_myClanPage.gameObject.SetActive(true);
        }

        public void OnPressTopClan()
        {
            m_topClansPage.gameObject.SetActive(true);
            m_myClanPage.gameObject.SetActive(false);
        }

        /// <summary>
        /// A ClanId of 0 or more enables My Clan and disables Create, and a negative one does the
        /// reverse.
        /// </summary>
        void OnEnable()
        {
            m_topClansPage.gameObject.SetActive(true);
            m_myClanPage.gameObject.SetActive(false);

            if (Reseption.RcClient.Instance.Rc.ClanId >= 0)
            {
                m_myClanBtn.interactable = true;
                m_createClanBtn.interactable = false;
            }
            else
            {
                m_myClanBtn.interactable = false;
                m_createClanBtn.interactable = true;            
            }
        }
    }
}
