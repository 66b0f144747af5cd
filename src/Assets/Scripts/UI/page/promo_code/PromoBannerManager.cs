/*
 * Drives the promo banners at start. It initializes every banner first, so each delay counter is
 * updated, then shows only the first enabled banner in array order together with the background.
 * Closing hides the background and all banners. A banner press is routed to the screen's garage
 * for OpenTank banners.
 */
using UnityEngine;

namespace UI
{
    public class PromoBannersManager : MonoBehaviour
    {
        public SelectCharacterScreen m_root;
        public Transform m_bg;
        public PromoBanner[] m_banners;

        // Use this for initialization
        void Start()
        {
            foreach(var v in m_banners)
            {
                v.Init(this);
            }

            foreach (var v in m_banners)
            {
                if(v.IsEnable)
                {
                    v.Show();
                    m_bg.gameObject.SetActive(true);
                    return;
                }                
            }
        }

        public void OnPressClose()
        {
            m_bg.gameObject.SetActive(false);
            foreach (var v in m_banners)
            {
                v.gameObject.SetActive(false);
            }
            
        }

        public void OnPressShow(PromoBanner banner)
        {
            switch (banner.m_type)
            {
                case UI.EBannerType.OpenTank:
                    m_root.OnOpenGarageAndSelectVehicle(banner.m_tankId);
                    break;
                // Other banner types have no action beyond closing.
                default:
                    break;
            }
        }
    }
}
