/*
 * Dialog that bans a chat user: OnEnable shows UserName with the duration buttons hidden,
 * OnActivateBanHammer reveals them, and Ban sends the stored channel, account, name and message
 * with the chosen hours, then hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Social.Chat
{
    public class ChatBanHammerDlg : MonoBehaviour
    {
        public Text m_userName;
        public Transform m_buttons;

        public int ChannelId { get; set; }
        public int AcclId { get; set; }
        public string UserName { get; set; }
        public string Message { get; set; }

        public void Ban(int iHours)
        {
            Reseption.RcClient.Instance.Rc.TryBanChat(this.ChannelId, this.UserName, this.Message, iHours, this.AcclId);
            this.Exit();
        }

        /// <summary>
        /// UserName must be set before the object is enabled, because it is read only here.
        /// </summary>
        private void OnEnable()
        {
            this.m_userName.text = this.UserName;
            this.m_buttons.gameObject.SetActive(false);
        }

        public void Exit()
        {
            base.gameObject.SetActive(false);
        }

        public void OnActivateBanHammer()
        {
            this.m_buttons.gameObject.SetActive(true);
        }
    }
}
