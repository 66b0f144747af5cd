/*
 * While enabled, checks the VIP flag once per second. It shows m_object for VIP users, or for
 * non-VIP users when m_reverce is set.
 */
using MMO.Client.Unity.Reseption;
using System.Collections;
using UnityEngine;

namespace UI
{
    public class ShowIfVip : MonoBehaviour
    {
        public Transform m_object;
        public bool m_reverce;

        /// <summary>
        /// Unity stops this loop when the component is disabled, and OnEnable starts it again.
        /// </summary>
        private IEnumerator UpdateVipView()
        {
            while (true)
            {
                if (Rc.Instance.IsVip)
                {
                    this.m_object.gameObject.SetActive(!this.m_reverce);
                }
                else
                {
                    this.m_object.gameObject.SetActive(this.m_reverce);
                }
                yield return new WaitForSeconds(1f);
            }
        }

        private void OnEnable()
        {
            base.StartCoroutine(this.UpdateVipView());
        }
    }
}
