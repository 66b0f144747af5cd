/*
 * Plays a gift-opening sequence. OnEnable restores the closed gift, and OnPressOpen starts the
 * animation and a timed coroutine. Core.Game.Instance.Gift is treated as the new gold total: the
 * label shows Gift minus the current Golds, after which Golds is set to Gift and Gift is cleared.
 */
using UnityEngine;
using System.Collections;
using Reseption;
using UnityEngine.UI;

namespace UI
{
    public class RewardDlg : MonoBehaviour
    {
        public Animator m_giftAnimation;
        public Button m_openBtn;
        public Transform m_openEffect;
        public Text m_goldsCount;
        public Button m_closeDlgBtn;

        public void OnPressOpen()
        {
            m_openBtn.gameObject.SetActive(false);
            m_giftAnimation.SetTrigger("open");
            StartCoroutine(AnimateGiftOpen());
        }

        IEnumerator AnimateGiftOpen()
        {
            yield return new WaitForSeconds(1.1f);            

            m_giftAnimation.gameObject.SetActive(false);
            m_openEffect.gameObject.SetActive(true);
            // For example, Gift 1500 and Golds 1000 show 500. This label must be set before Golds
            // is overwritten two steps later, or it would show 0.
            m_goldsCount.text = (Core.Game.Instance.Gift - RcClient.Instance.Rc.Golds).ToString();
            yield return new WaitForSeconds(0.2f);
            RcClient.Instance.Rc.Golds = Core.Game.Instance.Gift;
            Core.Game.Instance.Gift = 0;
            yield return new WaitForSeconds(0.8f);
            m_closeDlgBtn.gameObject.SetActive(true);
        }        

        /// <summary>
        /// The open trigger is reset so that a trigger left over from an earlier opening cannot
        /// replay when the dialog is shown again.
        /// </summary>
        void OnEnable()
        {
            m_giftAnimation.gameObject.SetActive(true);
            m_openEffect.gameObject.SetActive(false);
            m_closeDlgBtn.gameObject.SetActive(false);
            m_openBtn.gameObject.SetActive(true);
            m_giftAnimation.ResetTrigger("open");
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
