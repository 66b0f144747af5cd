/*
 * Gates a promo banner on a remote settings flag and on per-device show counters kept in
 * PlayerPrefs. PromoBannersManager calls Init, which loads the counters and counts the delay down
 * by one. The manager then reads IsEnable and calls Show on the banner it picks, which raises the
 * show count and restarts the delay. Counter keys include a token from remote settings. Clicking
 * the banner or its Close child hides it through the manager.
 */
using MMO.Client.Unity.Reseption;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace UI
{
    [RequireComponent(typeof(Button))]
    public class PromoBanner : MonoBehaviour
    {
        //needed for remote settings
        //{"P3" : {"enable":true, max_show:3, max_delay" : 5} }
        public string m_enableKey;

        public EBannerType m_type;
        public int m_tankId;

        public int m_maxShowCount;
        public int m_maxShowDelay;       
        

        private Button m_buttonClose;

        private int m_showCount;
        private int m_showDelay;

        private PromoBannersManager m_manager;
        private string m_initialToken = string.Empty;

        public bool IsEnable
        {
            get
            {

                //check remote settings
                if (!RemoteSettings.GetBool(m_enableKey, false))
                    return false;

                //check show count
                if (m_showCount >= m_maxShowCount)
                    return false;

                //check show delay
                if (m_showDelay > 0)
                    return false;

                //check type of banner
                if(m_type == EBannerType.OpenTank)
                {
                    // An OpenTank banner is held back once any of the player's items has the
                    // promoted vehicle id.
                    foreach(var v in Reseption.RcClient.Instance.Rc.Items)
                    {
                        if(v.vehicle_id.Value == m_tankId)
                            return false;
                    }                    
                }

                return true;
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);

            // Saves the new count and restarts the delay at m_maxShowDelay; the in-memory fields
            // are left as they were, so the change takes effect from the next Init.
            PlayerPrefs.SetInt(m_enableKey + ".showCount" + m_initialToken, m_showCount + 1);
            PlayerPrefs.SetInt(m_enableKey + ".showDelay" + m_initialToken, m_maxShowDelay);
            PlayerPrefs.Save();
        }

        public void Init(PromoBannersManager manager)
        {
            m_manager = manager;

            // With the flag off the counters aren't touched; IsEnable fails on the flag first
            // anyway.
            if (RemoteSettings.GetBool(m_enableKey, false))
            {
                // The token is part of every counter key, so a new token starts from count 0 and
                // delay 0.
                m_initialToken = RemoteSettings.GetString(m_enableKey + ".token", string.Empty);

                m_showCount = PlayerPrefs.GetInt(m_enableKey + ".showCount" + m_initialToken, 0);
                m_showDelay = PlayerPrefs.GetInt(m_enableKey + ".showDelay" + m_initialToken, 0);
                // Each Init lowers the saved delay by one. Example: with m_maxShowDelay 5, Show
                // saves 5; the next Inits read 4, 3, 2 and 1 and are blocked, and the fifth reads
                // 0 and may show again. While the banner isn't shown, the value keeps dropping
                // below zero.
                --m_showDelay;
                PlayerPrefs.SetInt(m_enableKey + ".showDelay" + m_initialToken, m_showDelay);
                PlayerPrefs.Save();
            }
        }

        // Use this for initialization
        void Start()
        {
            // The Close child is optional; without it or its Button, only the banner press is
            // wired.
            Transform closeTransform = transform.Find("Close");
            if (closeTransform != null)
            {
                m_buttonClose = closeTransform.GetComponent<Button>();
                if (m_buttonClose != null)
                {
                    m_buttonClose.onClick.AddListener(OnPressClose);
                }
            }

            Button btn = GetComponent<Button>();
            btn.onClick.AddListener(OnPress);
        }

        void OnDestroy()
        {
            if (m_buttonClose != null)
            {
                m_buttonClose.onClick.RemoveAllListeners();
            }
        }

        private void OnPressClose()
        {
            gameObject.SetActive(false);
            m_manager.OnPressClose();
        }

        private void OnPress()
        {
            m_manager.OnPressShow(this);
            // A banner press runs its action first, then closes the same way the close button
            // does.
            OnPressClose();
        }
    }
}
