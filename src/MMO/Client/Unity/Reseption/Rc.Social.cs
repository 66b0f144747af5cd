/*
 * Keeps the social state of the reception connection and updates it from server events.
 * OnSocialEvent decodes chat, friend-state, friend-request and group-request events. Chat lines
 * are stored per channel in a capped history, and friend changes edit Friends and
 * NotReadedMessages. Listeners are told after the state changes. Chat events also carry the ban
 * time and the player's clan id, and a new clan id triggers a fresh GetClanInfo request.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity.Reseption
{
    // The social part of the reception connection: chat, friends, group invites and the clan.
    public partial class Rc
    {
        /// <summary>
        /// The most lines kept per channel; the oldest are dropped first.
        /// </summary>
        const int CHAT_HISTORY = 50;

        readonly List<FriendInfo> m_friends = new List<FriendInfo>();
        readonly HashSet<int> m_notReadedMessages = new HashSet<int>();
        readonly Dictionary<int, List<SChatMessage>> m_chatMessages = new Dictionary<int, List<SChatMessage>>();
        DateTime m_chatBanEnd;
        int m_clanId = -1;
        /// <summary>
        /// Starts empty rather than null, so TopClans can be read before the first GetTopClans
        /// reply.
        /// </summary>
        Cl2Rc_GetTopClans.CashItem[] m_topClans = new Cl2Rc_GetTopClans.CashItem[0];

        public Action<SChatMessage> OnChatMessageResponce;
        public Action<Rc2Cl_ChangeFriendState> OnChangeFriendState;
        public Action<Rc2Cl_AddFriendRequest> OnAddFriendRequest;
        public Action<Rc2Cl_GroupRequest> OnGroupRequest;

        public List<FriendInfo> Friends
        {
            get { return m_friends; }
        }

        // The whisper channels (the other player's account id) with lines not read yet.
        public HashSet<int> NotReadedMessages
        {
            get { return m_notReadedMessages; }
        }

        public int ChatBannedMinutesTime
        {
            // Rounds the rest of the ban up to whole minutes. With 90 seconds left, 1.5 minutes
            // becomes 2. Once the end has passed, the negative value is clamped to 0.
            get { return Math.Max(0, (int)Math.Ceiling((m_chatBanEnd - DateTime.UtcNow).TotalMinutes)); }
        }

        // -1 without a clan.
        public int ClanId
        {
            get { return m_clanId; }
        }

        public Cl2Rc_GetClanInfo.Response ClanInfo { get; internal set; }

        public Cl2Rc_GetTopClans.CashItem[] TopClans
        {
            get { return m_topClans; }
            internal set { m_topClans = value; }
        }

        // The whisper lines with that player, oldest first.
        public IEnumerable<SChatMessage> GetChatMessages(int channelId)
        {
            List<SChatMessage> messages;
            // Returns a copy, so later lines don't change it; an unknown channel gives an empty
            // array.
            return m_chatMessages.TryGetValue(channelId, out messages) ? messages.ToArray() : new SChatMessage[0];
        }

        public void TryBanChat(int channelId, string userName, string message, int hours, int accId)
        {
            Cl2Rc_BanChat.Request request = new Cl2Rc_BanChat.Request { m_channelId = channelId, m_userName = userName, m_message = message, m_hours = hours, m_accId = accId };
            // No callback, so the result of a ban request is not reported back.
            SendOperation(EOperationCode.BanChat, request, new Cl2Rc_BanChat.Handler(), null);
        }

        partial void OnSocialEvent(EventData eventData)
        {
            // Event codes other than these four are ignored.
            switch ((EEventCode)eventData.Code)
            {
                case EEventCode.ChatMessage:
                    OnChat(OperationCodec.Read<Rc2Cl_ChatMessage>(eventData.Parameters));
                    break;
                case EEventCode.ChangeFriendState:
                    Rc2Cl_ChangeFriendState friendState = OperationCodec.Read<Rc2Cl_ChangeFriendState>(eventData.Parameters);
                    FriendInfo friend = m_friends.Find(f => f.id == friendState.m_friendId);
                    if (!friendState.m_friend)
                    {
                        // Find gives null for an unknown friend, and List.Remove(null) only
                        // returns false. A removal for someone not listed therefore just clears
                        // the unread mark.
                        m_friends.Remove(friend);
                        m_notReadedMessages.Remove(friendState.m_friendId);
                    }
                    else if (friend == null)
                    {
                        m_friends.Add(new FriendInfo { id = friendState.m_friendId, name = friendState.m_name, online = friendState.m_online });
                    }
                    else
                    {
                        // For a known friend only the online flag is refreshed; the name stays as
                        // first stored.
                        friend.online = friendState.m_online;
                    }
                    // Listeners run after Friends is updated, so they see the new list.
                    if (OnChangeFriendState != null)
                    {
                        OnChangeFriendState(friendState);
                    }
                    break;
                case EEventCode.AddFriendRequest:
                    Rc2Cl_AddFriendRequest friendRequest = OperationCodec.Read<Rc2Cl_AddFriendRequest>(eventData.Parameters);
                    if (OnAddFriendRequest != null)
                    {
                        OnAddFriendRequest(friendRequest);
                    }
                    break;
                case EEventCode.GroupRequest:
                    Rc2Cl_GroupRequest groupRequest = OperationCodec.Read<Rc2Cl_GroupRequest>(eventData.Parameters);
                    if (OnGroupRequest != null)
                    {
                        OnGroupRequest(groupRequest);
                    }
                    break;
            }
        }

        void OnChat(Rc2Cl_ChatMessage chat)
        {
            // Each chat event resets the ban end from its own minutes; a value of 0 ends any ban
            // at once.
            m_chatBanEnd = DateTime.UtcNow.AddMinutes(chat.m_chatBannedMinutes);
            // The clan id comes with chat events. On a change ClanInfo is cleared and, for a
            // non-negative id, fetched again. The GetClanInfo handler drops replies whose id no
            // longer matches.
            if (chat.m_clanId != m_clanId)
            {
                m_clanId = chat.m_clanId;
                ClanInfo = null;
                if (m_clanId >= 0)
                {
                    Cl2Rc_GetClanInfo.SendRequest(this, m_clanId, null);
                }
            }
            foreach (SChatMessage message in chat.m_messages)
            {
                // Group lines are not stored or marked unread, but they are still passed to
                // OnChatMessageResponce below.
                if (message.m_eType != EChatMessageType.EChatMessageType_Group)
                {
                    List<SChatMessage> messages;
                    if (!m_chatMessages.TryGetValue(message.m_iChannelId, out messages))
                    {
                        m_chatMessages[message.m_iChannelId] = messages = new List<SChatMessage>();
                    }
                    messages.Add(message);
                    // At most one line is trimmed per add, so the list never exceeds CHAT_HISTORY:
                    // the 51st line removes the oldest.
                    if (messages.Count > CHAT_HISTORY)
                    {
                        messages.RemoveAt(0);
                    }
                    // Lines from other accounts mark their channel unread; the player's own lines
                    // do not.
                    if (message.m_iAccId != AccountId)
                    {
                        m_notReadedMessages.Add(message.m_iChannelId);
                    }
                }
                if (OnChatMessageResponce != null)
                {
                    OnChatMessageResponce(message);
                }
            }
        }
    }
}
