/*
 * Holds the scene references and channel id for one chat channel entry, plus a settable id of its
 * last message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Social.Chat
{
    public class ChannelItemView : MonoBehaviour
    {
        public Transform m_active;
        public Transform m_noactive;
        public int m_chatChannelId;
        public Button m_activationBtn;
        public Text m_channelName;

        public int LastMessageId { get; set; }
    }
}
