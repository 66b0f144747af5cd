/*
 * Chat types: the message kind, whether a chat is open or closed, the writer's account kind, and
 * the chat line that the codec sends field by field.
 */
namespace MMO.Common.Operations
{
    public enum EChatMessageType
    {
        /// <summary>
        /// Group is 0 and Whisper 1 when sent.
        /// </summary>
        EChatMessageType_Group,
        Whisper,
    }

    public enum EChatSatet
    {
        Open,
        Close,
    }

    public enum EAccountType
    {
        Player,
        Moder,
        System,
    }

    // One chat line; a whisper's channel is the other player's account id.
    public class SChatMessage
    {
        public EChatMessageType m_eType;
        public int m_iChannelId;
        public int m_iMessageId;
        public int m_iAccId;
        public int m_iAccountType;
        public bool m_isVip;
        public string m_strName;
        public string m_strMessage;
        public string m_strTime;
    }
}
