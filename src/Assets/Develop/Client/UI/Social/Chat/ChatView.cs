/*
 * Chat panel that shows one channel at a time and sends typed messages. ActivateChannel tells the
 * server when a group channel closes or opens, clears the unread mark for other channel types, and
 * destroys the shown messages. OpenChannel then replays stored history through
 * OnChatMessageResponce, which is also the live event handler and drops messages for any other
 * channel or type. OnNewMessage lays out each message over two frames, stacking it after the
 * previous one, while clicking a name opens a menu whose stored account drives the invite and
 * reply actions.
 */
using EntryPoint;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common.Operations;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Social.Chat
{
    public class ChatView : MonoBehaviour
    {
        [SerializeField]
        public Color m_firstMessageBg;
        public Input m_input;
        public RectTransform m_messagesList;
        [SerializeField]
        public MessageView m_messagePref;
        public Scrollbar m_scrollbar;
        [SerializeField]
        public Color m_secondMessageBg;
        public Text m_headerChatName;
        public ChatBanHammerDlg m_banHammerDlg;
        public Button m_inviteToClan;
        public Button m_turnTo;
        public Transform m_menu;
        public Text m_menuUserName;
        public Button m_clanChannel;
        public Button m_globalChannel;
        public ScrollRect m_view;
        /// <summary>
        /// Zero means no channel is active; both submitting and the close notification check for
        /// it.
        /// </summary>
        private int m_iActiveChannelId;
        private int m_iMessagesCount;
        /// <summary>
        /// Most recently added message view, used to place the next one after it; OnNewMessage
        /// reads it before replacing it.
        /// </summary>
        private MessageView m_oldMessage;
        private EChatMessageType m_activeType;
        /// <summary>
        /// Account id picked by OnPressName, used as the target of the invite actions.
        /// </summary>
        private int m_menuUserId;

        /// <summary>
        /// The previous group channel gets a Close state before the new one gets Open, so switching
        /// from channel 1 to a clan channel sends Close for 1 and then Open for the clan channel.
        /// </summary>
        private void ActivateChannel(EChatMessageType eType, int iId)
        {
            if ((this.m_iActiveChannelId != 0) && (this.m_activeType == EChatMessageType.EChatMessageType_Group))
            {
                MMO.Client.Unity.Operations.Cl2Rc_ChatState.SendRequest(Reseption.RcClient.Instance.Rc, this.m_iActiveChannelId, EChatSatet.Close, 0, null);
            }
            if (eType != EChatMessageType.EChatMessageType_Group)
            {
                Reseption.RcClient.Instance.Rc.NotReadedMessages.Remove(iId);
            }
            this.m_iActiveChannelId = iId;
            this.m_activeType = eType;
            this.m_input.gameObject.SetActive(true);
            if (eType == EChatMessageType.EChatMessageType_Group)
            {
                MMO.Client.Unity.Operations.Cl2Rc_ChatState.SendRequest(Reseption.RcClient.Instance.Rc, this.m_iActiveChannelId, EChatSatet.Open, 0, null);
            }
            // The list height is reset to zero because OnNewMessage grows it by the height of each
            // added message.
            this.m_messagesList.sizeDelta = new Vector2(this.m_messagesList.sizeDelta.x, 0f);
            for (int i = 0; i < this.m_messagesList.childCount; i++)
            {
                AppEntry.DestroyGameObject(this.m_messagesList.GetChild(i).gameObject, 0f);
            }
        }

        private void Update()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Return))
            {
                this.OnSubmitMessage();
            }
        }

        /// <summary>
        /// Adds one message view. The background alternates by message id parity: id 4 uses
        /// m_firstMessageBg and id 5 uses m_secondMessageBg.
        /// </summary>
        private IEnumerator OnNewMessage(
            int iAccId,
            string strName,
            string strMessage,
            int id,
            string strTime,
            int iAccType,
            bool isVip)
        {
            MessageView message = Instantiate<MessageView>(this.m_messagePref);
            message.Level = iAccId;
            message.Name = strName;
            message.Time = strTime;
            message.Message = strMessage;
            message.transform.SetParent(this.m_messagesList.transform, false);
            message.BgColor = (id % 2) == 0 ? this.m_firstMessageBg : this.m_secondMessageBg;
            message.AccId = iAccId;
            message.Init(this, iAccType, isVip);
            MessageView oldMessage = this.m_oldMessage;
            this.m_oldMessage = message;
            // Waits one frame so the text layout can size m_message before its height is read.
            yield return null;
            // Row height is the text height plus 20, so text 40 units tall gives a 60-unit row.
            message.GetComponent<RectTransform>().sizeDelta = new Vector2(message.GetComponent<RectTransform>().sizeDelta.x, 20f + message.m_message.GetComponent<RectTransform>().sizeDelta.y);
            if (oldMessage != null)
            {
                // Places the row at the previous row's y plus that row's height; for example,
                // previous y 100 and height 60 give 160.
                message.transform.localPosition = new Vector3(message.transform.localPosition.x, oldMessage.transform.localPosition.y + oldMessage.GetComponent<RectTransform>().sizeDelta.y, message.transform.localPosition.z);
            }
            // The list height becomes the sum of all row heights added since the last
            // ActivateChannel.
            this.m_messagesList.sizeDelta = new Vector2(this.m_messagesList.sizeDelta.x, this.m_messagesList.sizeDelta.y + message.GetComponent<RectTransform>().sizeDelta.y);
            // Another frame lets the scroll view take the new content size before the scrollbar is
            // moved to 1.
            yield return null;
            this.m_scrollbar.value = 1f;
        }

        public void OnPressExitFromMenu()
        {
            this.m_menu.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sends the invite for the menu's account and shows a local System line. The line is
        /// addressed to group channel 1, so it appears only while the global channel is active.
        /// </summary>
        public void OnPressInviteToClan()
        {
            MMO.Client.Unity.Operations.Cl2Rc_InviteToClan.SendRequest(Reseption.RcClient.Instance.Rc, this.m_menuUserId, null);
            SChatMessage message1 = new SChatMessage();
            message1.m_eType = EChatMessageType.EChatMessageType_Group;
            message1.m_iAccId = 0;
            message1.m_iAccountType = 0;
            message1.m_iChannelId = 1;
            message1.m_isVip = false;
            message1.m_strMessage = "Clan invitation sent: " + m_menuUserName.text;
            message1.m_strName = "System";
            message1.m_strTime = "--:--";
            this.OnChatMessageResponce(message1);
            this.m_menu.gameObject.SetActive(false);
        }

        public void OnPressInviteToFriend()
        {
            MMO.Client.Unity.Operations.Cl2Rc_TryAddFriend.SendRequest(Reseption.RcClient.Instance.Rc, this.m_menuUserId, null);
            SChatMessage message = new SChatMessage();
            message.m_eType = EChatMessageType.EChatMessageType_Group;
            message.m_iAccId = 0;
            message.m_iAccountType = 0;
            message.m_iChannelId = 1;
            message.m_isVip = false;
            message.m_strMessage = "Invitation sent: " + m_menuUserName.text;
            message.m_strName = "System";
            message.m_strTime = "--:--";
            this.OnChatMessageResponce(message);
            this.m_menu.gameObject.SetActive(false);
        }

        public void OnPressTurnTo()
        {
            this.m_input.text = this.m_menuUserName.text + ", ";
            this.m_menu.gameObject.SetActive(false);
        }

        /// <summary>
        /// Handles both live server messages and replayed history. A message is shown only when
        /// both its channel id and its type match the active ones; for example, a clan message is
        /// dropped while global channel 1 is active.
        /// </summary>
        private void OnChatMessageResponce(SChatMessage message)
        {
            if ((this.m_iActiveChannelId == message.m_iChannelId) && (this.m_activeType == message.m_eType))
            {
                if (message.m_eType != EChatMessageType.EChatMessageType_Group)
                {
                    Reseption.RcClient.Instance.Rc.NotReadedMessages.Remove(message.m_iChannelId);
                }
                base.StartCoroutine(this.OnNewMessage(message.m_iAccId, message.m_strName, message.m_strMessage, message.m_iMessageId, message.m_strTime, message.m_iAccountType, message.m_isVip));
            }
        }

        /// <summary>
        /// Global chat is group channel 1, and its button stays disabled while it is the active
        /// channel.
        /// </summary>
        public void OnPressGlobalChat()
        {
            this.m_clanChannel.interactable = true;
            this.m_globalChannel.interactable = false;
            this.ActivateChannel(EChatMessageType.EChatMessageType_Group, 1);
        }

        public void OnPressClanChat()
        {
            // Clan chat can be opened only when clan info is present, and it uses the clan's own
            // channel id.
            if (Reseption.RcClient.Instance.Rc.ClanInfo != null)
            {
                this.m_clanChannel.interactable = false;
                this.m_globalChannel.interactable = true;
                this.ActivateChannel(EChatMessageType.EChatMessageType_Group, Reseption.RcClient.Instance.Rc.ClanInfo.m_clanChatChannelId);
            }
        }

        private void OnDestroy()
        {
            if ((this.m_iActiveChannelId != 0) && (this.m_activeType == EChatMessageType.EChatMessageType_Group))
            {
                MMO.Client.Unity.Operations.Cl2Rc_ChatState.SendRequest(Reseption.RcClient.Instance.Rc, this.m_iActiveChannelId, EChatSatet.Close, 0, null);
            }
        }

        private void OnDisable()
        {
            // Because the handler is removed on disable, messages that arrive while hidden are not
            // drawn; OnEnable replays history for non-group channels.
            Reseption.RcClient.Instance.Rc.OnChatMessageResponce -= new Action<SChatMessage>(this.OnChatMessageResponce);
        }

        private void OnEnable()
        {
            Reseption.RcClient.Instance.Rc.OnChatMessageResponce += new Action<SChatMessage>(this.OnChatMessageResponce);
            // A non-group channel is rebuilt from stored history, using the header text as its
            // name; a group channel keeps the views already shown.
            if (this.m_activeType != EChatMessageType.EChatMessageType_Group)
            {
                this.OpenChannel(this.m_activeType, this.m_iActiveChannelId, this.m_headerChatName.text);
            }
        }

        public void OnSubmitMessage()
        {
            if ((this.m_input.text.Length != 0) && (this.m_iActiveChannelId != 0))
            {
                // A chat ban blocks only group channels. The message is not sent, the input keeps
                // its text, and a local notice shows when the ban ends: 90 banned minutes at 10:00
                // gives 11:30.
                if ((this.m_activeType == EChatMessageType.EChatMessageType_Group) && (Reseption.RcClient.Instance.Rc.ChatBannedMinutesTime > 0))
                {
                    DateTime exitTime = DateTime.Now.AddMinutes(Reseption.RcClient.Instance.Rc.ChatBannedMinutesTime);
                    base.StartCoroutine(this.OnNewMessage(0, string.Empty, LocalizedText.GetText("SOCIAL.CHAT_BANNED") + exitTime.ToShortDateString() + " " + exitTime.ToShortTimeString(), 0, "--:--", 0x3e7, false));
                }
                else
                {
                    // Nothing is drawn locally here; views come only from OnChatMessageResponce or
                    // from the ban notice.
                    MMO.Client.Unity.Operations.Cl2Rc_ChatMessage.SendRequest(Reseption.RcClient.Instance.Rc, this.m_iActiveChannelId, this.m_activeType, this.m_input.text, null);
                    this.m_input.text = string.Empty;
                }
            }
        }

        public void OnPressAddToGroup()
        {
            MMO.Client.Unity.Operations.Cl2Rc_TryAddToGroup.SendRequest(Reseption.RcClient.Instance.Rc, this.m_iActiveChannelId, null);
            base.Invoke(nameof(SetActiveInteractableBtn), 2f);
        }

        private void SetActiveInteractableBtn()
        {
        }

        /// <summary>
        /// True only when a non-group channel with this id is shown; a group channel never counts
        /// as active here.
        /// </summary>
        public bool IsActive(int iId)
        {
            return (this.m_activeType != EChatMessageType.EChatMessageType_Group) &&
                   (this.m_iActiveChannelId == iId);
        }

        public void OnPressName(int accId, string strName)
        {
            this.m_menuUserId = accId;
            this.m_menuUserName.text = strName;
            this.m_menu.gameObject.SetActive(true);
        }

        /// <summary>
        /// Clears the panel, then replays the channel's stored messages through the same filter as
        /// live ones, so entries whose type differs from eType are skipped.
        /// </summary>
        public void OpenChannel(EChatMessageType eType, int iChannelId, string strName)
        {
            this.m_headerChatName.text = strName;
            this.ActivateChannel(eType, iChannelId);
            foreach (SChatMessage message in Reseption.RcClient.Instance.Rc.GetChatMessages(iChannelId))
            {
                this.OnChatMessageResponce(message);
            }
        }

        private void Start()
        {
            // The clan button may be unassigned; when it is present, it is enabled only if clan
            // info exists.
            if (this.m_clanChannel != null)
            {
                if (Reseption.RcClient.Instance.Rc.ClanInfo != null)
                {
                    this.m_clanChannel.interactable = true;
                }
                else
                {
                    this.m_clanChannel.interactable = false;
                }
            }
            this.m_globalChannel.interactable = false;
            this.m_input.onSubmit += new Action(this.OnSubmitMessage);
            this.ActivateChannel(EChatMessageType.EChatMessageType_Group, 1);
        }
    }
}
