/*
 * Hides m_content at start, then every 0.2 seconds shows it only while the unread-message
 * collection has at least one entry.
 */
using UnityEngine;

namespace UI.Social.Chat
{
    public class ActiveIfNotReadMsg : MonoBehaviour
    {
        public Transform m_content;

        private void OnUpdate()
        {
            this.m_content.gameObject.SetActive(Reseption.RcClient.Instance.Rc.NotReadedMessages.Count > 0);
        }

        private void Start()
        {
            this.m_content.gameObject.SetActive(false);
            base.InvokeRepeating(nameof(OnUpdate), 0.2f, 0.2f);
        }
    }
}
