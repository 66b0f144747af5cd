/*
 * One chat row: its setters write straight into its Text and Image parts, and Init, called after
 * the fields are filled, builds the colored name label and wires up the buttons. An empty Name
 * marks a system line. A VIP or system line that starts with "http" and is longer than 10
 * characters becomes a clickable link instead of text.
 */
using MMO.Client.Unity.Reseption;
using MMO.Common.Operations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Social.Chat
{
    public class MessageView : MonoBehaviour
    {
        private string m_strName;
        public Text m_name;
        public Text m_message;
        public Text m_time;
        public Text m_level;
        public Image m_bg;
        public CanvasGroup m_canvasGroup;
        public Button m_buttonShowMenu;
        public Button m_buttonCkickToName;
        public Button m_linkButton;
        public Transform m_menu;

        /// <summary>
        /// Builds the name label from Name, the account type and the VIP flag. An empty name shows
        /// System, and a message of the form "!x" is replaced by the localized banned-user sentence
        /// around x.
        /// </summary>
        private void SetLableName(int iAccType, bool vip)
        {
            string strName = Name;
            if (strName == string.Empty)
            {
                strName = "<color=#FF0000>System</color>";
                if (this.Message[0] == '!')
                {
                    string bannedName = this.Message.Substring(1);
                    this.Message = LocalizedText.GetText("SOCIAL.CHAT_BANNED_BEGIN") + " '" + bannedName + "' " + LocalizedText.GetText("SOCIAL.CHAT_BANNED_END");
                }
            }
            else
            {
                // Moderator and System account types each get their own color; other types are
                // colored only when VIP.
                switch (((EAccountType)iAccType))
                {
                    case EAccountType.Moder:
                        strName = "<color=#FF0000>" + strName + "</color>";
                        break;

                    case EAccountType.System:
                        strName = "<color=#AAFF00>" + strName + "</color>";
                        break;

                    default:
                        if (vip)
                        {
                            strName = "<color=#AAAA00>" + strName + "</color>";
                        }
                        break;
                }
            }
            // LableName appends a colon, so a Name of "abc" shows as "abc:".
            this.LableName = strName;
        }

        public int AccId { get; set; }

        public Color BgColor
        {
            set
            {
                this.m_bg.color = value;
            }
        }

        public string Name
        {
            get
            {
                return this.m_strName;
            }
            set
            {
                this.m_strName = value;
            }
        }

        public string LableName
        {
            set
            {
                this.m_name.text = value + ":";
            }
        }

        public int Level
        {
            set
            {
                this.m_level.text = value.ToString();
            }
        }

        public string Time
        {
            set
            {
                this.m_time.text = value;
            }
        }

        public string Message
        {
            get
            {
                return this.m_message.text;
            }
            set
            {
                this.m_message.text = value;
            }
        }

        public void Init(ChatView chat, int iAccType, bool vip)
        {
            this.SetLableName(iAccType, vip);

            m_buttonShowMenu.onClick.AddListener(() => {
            });
            m_buttonCkickToName.onClick.AddListener(() => {
                // The name button passes the stored account id and the raw name to the chat view's
                // menu, not the colored label.
                chat.OnPressName(this.AccId, this.m_strName);
            });
            if (vip || (Name == string.Empty))
            {
                if ((((this.Message.Length > 10) && (this.Message[0] == 'h')) && ((this.Message[1] == 't') && (this.Message[2] == 't'))) && (this.Message[3] == 'p'))
                {
                    this.m_linkButton.gameObject.SetActive(true);
                    // The URL moves to the link button's label and is read back from it on click,
                    // and the text line is emptied.
                    this.m_linkButton.GetComponentInChildren<Text>().text = this.Message;

                    this.m_linkButton.onClick.AddListener(() => {
                        Application.OpenURL(this.m_linkButton.GetComponentInChildren<Text>().text);
                    });
                    this.Message = string.Empty;
                }
            }
        }
    }
}
