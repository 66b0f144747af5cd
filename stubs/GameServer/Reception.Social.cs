// Plain stand-in of the reception server's social part (stubs/GameServer): chat channels, friends, groups and clans,
// kept in memory, with pushes to each player involved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using EGroupStateCommand = MMO.Common.NetData.EGroupStateCommand;

namespace GameServer
{
    // A group channel: the global one or a clan's. Its lines go to the peers that have it open.
    public class ChatChannel
    {
        public int m_id;
        public int m_lastMessageId;
        public List<ServerPeer> m_peers = new List<ServerPeer>();
        public List<SChatMessage> m_history = new List<SChatMessage>();
    }

    public class Clan
    {
        public int m_id;
        public string m_name;
        public string m_shortName;
        public int m_leaderId;
        public int m_chatChannelId;
        public List<int> m_members = new List<int>();
    }

    // The leader is m_members[0].
    public class SocialGroup
    {
        public List<int> m_members = new List<int>();
        public HashSet<int> m_ready = new HashSet<int>();
    }

    public partial class Reception
    {
        const int GLOBAL_CHANNEL = 1;
        const int CHAT_HISTORY = 20;
        const int GROUP_SIZE = 4;
        const int TOP_CLANS = 10;

        static readonly Regex s_clanName = new Regex("^[A-Za-z0-9][A-Za-z0-9 ]{1,18}[A-Za-z0-9]$");
        static readonly Regex s_clanShortName = new Regex("^[A-Za-z0-9]{2,5}$");

        // Keyed by account id.
        readonly Dictionary<int, HashSet<int>> m_friends = new Dictionary<int, HashSet<int>>();
        readonly Dictionary<int, HashSet<int>> m_friendRequests = new Dictionary<int, HashSet<int>>();
        readonly Dictionary<int, HashSet<int>> m_groupInvites = new Dictionary<int, HashSet<int>>();
        readonly Dictionary<int, SocialGroup> m_groups = new Dictionary<int, SocialGroup>();
        readonly Dictionary<int, List<SChatMessage>> m_offlineWhispers = new Dictionary<int, List<SChatMessage>>();
        readonly Dictionary<int, EAccountType> m_accountTypes = new Dictionary<int, EAccountType>();
        readonly Dictionary<int, DateTime> m_chatBans = new Dictionary<int, DateTime>();
        readonly Dictionary<int, DateTime> m_lastOnline = new Dictionary<int, DateTime>();
        readonly Dictionary<int, ChatChannel> m_channels = new Dictionary<int, ChatChannel>();
        readonly Dictionary<int, Clan> m_clans = new Dictionary<int, Clan>();
        int m_lastChannelId = GLOBAL_CHANNEL;
        int m_lastClanId;
        int m_lastWhisperId;

        // Makes the account a moderator (who may ban from the chat) or a system account, whose names the chat colours.
        public void SetAccountType(int accountId, EAccountType type)
        {
            lock (m_lock) if (FindAccount(accountId) != null) m_accountTypes[accountId] = type;
        }

        partial void OnSocialRequest(ServerPeer peer, Account account, OperationRequest request, ref object response)
        {
            if (account == null)
            {
                return;
            }
            Dictionary<byte, object> parameters = request.Parameters;
            switch ((EOperationCode)request.OperationCode)
            {
                case EOperationCode.ChatState: response = OnChatState(peer, account, OperationCodec.Read<Cl2Rc_ChatState.Request>(parameters)); break;
                case EOperationCode.ChatMessage: response = OnChatMessage(peer, account, OperationCodec.Read<Cl2Rc_ChatMessage.Request>(parameters)); break;
                case EOperationCode.BanChat: response = OnBanChat(account, OperationCodec.Read<Cl2Rc_BanChat.Request>(parameters)); break;
                case EOperationCode.TryAddFriend: response = OnTryAddFriend(account, OperationCodec.Read<Cl2Rc_TryAddFriend.Request>(parameters)); break;
                case EOperationCode.AddFriendSuccess: response = OnAddFriendSuccess(account, OperationCodec.Read<Cl2Rc_AddFriendSuccess.Request>(parameters)); break;
                case EOperationCode.DeleteFriend: response = OnDeleteFriend(account, OperationCodec.Read<MMO.Common.Operations.Cl2Rc_DeleteFriend.Request>(parameters)); break;
                case EOperationCode.TryAddToGroup: response = OnTryAddToGroup(account, OperationCodec.Read<Cl2Rc_TryAddToGroup.Request>(parameters)); break;
                case EOperationCode.AddToGroupSuccess: response = OnAddToGroupSuccess(account, OperationCodec.Read<Cl2Rc_AddToGroupSuccess.Request>(parameters)); break;
                case EOperationCode.GroupAction: response = OnGroupAction(account, OperationCodec.Read<Cl2Rc_GroupAction.Request>(parameters)); break;
                case EOperationCode.TryCreateClan: response = OnTryCreateClan(account, OperationCodec.Read<Cl2Rc_TryCreateClan.Request>(parameters)); break;
                case EOperationCode.InviteToClan: response = OnInviteToClan(account, OperationCodec.Read<Cl2Rc_InviteToClan.Request>(parameters)); break;
                case EOperationCode.GetClanInfo: response = OnGetClanInfo(OperationCodec.Read<Cl2Rc_GetClanInfo.Request>(parameters)); break;
                case EOperationCode.KickFromClan: response = OnKickFromClan(account, OperationCodec.Read<Cl2Rc_KickFromClan.Request>(parameters)); break;
                case EOperationCode.GetTopClans: response = OnGetTopClans(); break;
            }
        }

        // The player's friends, friend requests, missed whispers and chat state; its friends see it online.
        partial void OnSocialLogin(ServerPeer peer, Account account);

        partial void OnSocialLogin(ServerPeer peer, Account account)
        {
            foreach (int friendId in Ids(m_friends, account.m_id))
            {
                Push(peer, EEventCode.ChangeFriendState, FriendState(AccountById(friendId), true));
                Push(friendId, EEventCode.ChangeFriendState, FriendState(account, true));
            }
            foreach (int senderId in Ids(m_friendRequests, account.m_id))
            {
                Push(peer, EEventCode.AddFriendRequest, new Rc2Cl_AddFriendRequest { m_senderAccId = senderId, m_senderName = AccountById(senderId).m_name });
            }
            List<SChatMessage> whispers;
            if (m_offlineWhispers.TryGetValue(account.m_id, out whispers))
            {
                m_offlineWhispers.Remove(account.m_id);
            }
            SendChat(peer, whispers == null ? new SChatMessage[0] : whispers.ToArray());
        }

        // When the player's last connection drops: its friends see it offline, and it leaves its group.
        partial void OnSocialDisconnected(ServerPeer peer);

        partial void OnSocialDisconnected(ServerPeer peer)
        {
            Account account = peer.UserData as Account;
            lock (m_lock)
            {
                foreach (ChatChannel channel in m_channels.Values)
                {
                    channel.m_peers.Remove(peer);
                }
                if (account == null || IsOnline(account.m_id))
                {
                    return;
                }
                m_lastOnline[account.m_id] = DateTime.UtcNow;
                m_groupInvites.Remove(account.m_id);
                LeaveGroup(account.m_id);
                foreach (int friendId in Ids(m_friends, account.m_id))
                {
                    Push(friendId, EEventCode.ChangeFriendState, FriendState(account, true));
                }
            }
        }

        Account AccountById(int accountId)
        {
            return m_accounts.Values.FirstOrDefault(a => a.m_id == accountId);
        }

        ServerPeer[] PeersOf(int accountId)
        {
            return m_peers.Where(p => p.UserData is Account && ((Account)p.UserData).m_id == accountId).ToArray();
        }

        bool IsOnline(int accountId)
        {
            return PeersOf(accountId).Length > 0;
        }

        static HashSet<int> Ids(Dictionary<int, HashSet<int>> sets, int accountId)
        {
            HashSet<int> ids;
            if (!sets.TryGetValue(accountId, out ids))
            {
                sets[accountId] = ids = new HashSet<int>();
            }
            return ids;
        }

        void Push(ServerPeer peer, EEventCode code, object data)
        {
            peer.SendEvent(new EventData { Code = (byte)code, Parameters = OperationCodec.Write(data) });
        }

        void Push(int accountId, EEventCode code, object data)
        {
            foreach (ServerPeer peer in PeersOf(accountId)) Push(peer, code, data);
        }

        // ---- chat ----

        EAccountType AccountType(int accountId)
        {
            EAccountType type;
            return m_accountTypes.TryGetValue(accountId, out type) ? type : EAccountType.Player;
        }

        int ChatBannedMinutes(int accountId)
        {
            DateTime end;
            return m_chatBans.TryGetValue(accountId, out end) ? Math.Max(0, (int)Math.Ceiling((end - DateTime.UtcNow).TotalMinutes)) : 0;
        }

        Clan ClanOf(int accountId)
        {
            return m_clans.Values.FirstOrDefault(c => c.m_members.Contains(accountId));
        }

        // Chat lines for the peer's player, with its chat state.
        void SendChat(ServerPeer peer, params SChatMessage[] messages)
        {
            Account account = (Account)peer.UserData;
            Clan clan = ClanOf(account.m_id);
            Push(peer, EEventCode.ChatMessage, new Rc2Cl_ChatMessage { m_messages = messages, m_chatBannedMinutes = ChatBannedMinutes(account.m_id), m_clanId = clan == null ? -1 : clan.m_id });
        }

        void SendChatState(int accountId)
        {
            foreach (ServerPeer peer in PeersOf(accountId)) SendChat(peer);
        }

        SChatMessage Message(Account sender, EChatMessageType type, int channelId, int messageId, string text)
        {
            return new SChatMessage
            {
                m_eType = type, m_iChannelId = channelId, m_iMessageId = messageId, m_iAccId = sender.m_id, m_iAccountType = (int)AccountType(sender.m_id),
                m_isVip = sender.m_vipEndSecondsTime > DateTimeOffset.UtcNow.ToUnixTimeSeconds(), m_strName = sender.m_name, m_strMessage = text, m_strTime = DateTime.Now.ToString("HH:mm"),
            };
        }

        // The group channel that the account may use: the global one or its clan's.
        ChatChannel Channel(Account account, int channelId)
        {
            Clan clan = ClanOf(account.m_id);
            if (channelId != GLOBAL_CHANNEL && (clan == null || clan.m_chatChannelId != channelId))
            {
                return null;
            }
            ChatChannel channel;
            if (!m_channels.TryGetValue(channelId, out channel))
            {
                m_channels[channelId] = channel = new ChatChannel { m_id = channelId };
            }
            return channel;
        }

        void Post(ChatChannel channel, SChatMessage message)
        {
            channel.m_history.Add(message);
            if (channel.m_history.Count > CHAT_HISTORY)
            {
                channel.m_history.RemoveAt(0);
            }
            foreach (ServerPeer peer in channel.m_peers) SendChat(peer, message);
        }

        Cl2Rc_ChatState.Response OnChatState(ServerPeer peer, Account account, Cl2Rc_ChatState.Request request)
        {
            ChatChannel channel = Channel(account, request.m_channelId);
            if (channel != null)
            {
                channel.m_peers.Remove(peer);
                if (request.m_state == EChatSatet.Open)
                {
                    channel.m_peers.Add(peer);
                }
            }
            SendChat(peer, request.m_state == EChatSatet.Open && channel != null ? channel.m_history.Where(m => m.m_iMessageId > request.m_lastMessageId).ToArray() : new SChatMessage[0]);
            return new Cl2Rc_ChatState.Response();
        }

        // A whisper goes to both players, each seeing the other's id as the channel; one to an offline player waits for its login.
        Cl2Rc_ChatMessage.Response OnChatMessage(ServerPeer peer, Account account, Cl2Rc_ChatMessage.Request request)
        {
            Cl2Rc_ChatMessage.Response response = new Cl2Rc_ChatMessage.Response();
            if (string.IsNullOrEmpty(request.m_strMessage))
            {
                return response;
            }
            if (request.m_eType == EChatMessageType.Whisper)
            {
                Account target = AccountById(request.m_channelId);
                if (target == null || target == account)
                {
                    return response;
                }
                int messageId = ++m_lastWhisperId;
                foreach (ServerPeer own in PeersOf(account.m_id)) SendChat(own, Message(account, request.m_eType, target.m_id, messageId, request.m_strMessage));
                SChatMessage whisper = Message(account, request.m_eType, account.m_id, messageId, request.m_strMessage);
                if (IsOnline(target.m_id))
                {
                    foreach (ServerPeer other in PeersOf(target.m_id)) SendChat(other, whisper);
                }
                else
                {
                    if (!m_offlineWhispers.ContainsKey(target.m_id))
                    {
                        m_offlineWhispers[target.m_id] = new List<SChatMessage>();
                    }
                    m_offlineWhispers[target.m_id].Add(whisper);
                }
                response.m_success = true;
                return response;
            }
            ChatChannel channel = Channel(account, request.m_channelId);
            if (channel == null || ChatBannedMinutes(account.m_id) > 0)
            {
                SendChat(peer);
                return response;
            }
            Post(channel, Message(account, request.m_eType, channel.m_id, ++channel.m_lastMessageId, request.m_strMessage));
            response.m_success = true;
            return response;
        }

        // A moderator's ban: the channel reads "!name", which the chat shows as a ban notice.
        Cl2Rc_BanChat.Response OnBanChat(Account account, Cl2Rc_BanChat.Request request)
        {
            Cl2Rc_BanChat.Response response = new Cl2Rc_BanChat.Response();
            Account target = AccountById(request.m_accId);
            if (AccountType(account.m_id) != EAccountType.Moder || target == null || request.m_hours <= 0)
            {
                return response;
            }
            m_chatBans[target.m_id] = DateTime.UtcNow.AddHours(request.m_hours);
            Console.WriteLine("Chat ban: account " + target.m_id + " (" + target.m_name + ") for " + request.m_hours + " h by account " + account.m_id + ": \"" + request.m_message + "\"");
            ChatChannel channel;
            if (m_channels.TryGetValue(request.m_channelId, out channel))
            {
                SChatMessage notice = new SChatMessage { m_iChannelId = channel.m_id, m_iMessageId = ++channel.m_lastMessageId, m_iAccountType = (int)EAccountType.System, m_strName = "", m_strMessage = "!" + target.m_name, m_strTime = DateTime.Now.ToString("HH:mm") };
                Post(channel, notice);
            }
            SendChatState(target.m_id);
            response.m_success = true;
            return response;
        }

        // ---- friends ----

        Rc2Cl_ChangeFriendState FriendState(Account friend, bool bFriend)
        {
            return new Rc2Cl_ChangeFriendState { m_friendId = friend.m_id, m_name = friend.m_name, m_friend = bFriend, m_online = bFriend && IsOnline(friend.m_id) };
        }

        Cl2Rc_TryAddFriend.Response OnTryAddFriend(Account account, Cl2Rc_TryAddFriend.Request request)
        {
            Cl2Rc_TryAddFriend.Response response = new Cl2Rc_TryAddFriend.Response();
            Account target = AccountById(request.m_accId);
            if (target == null || target == account || Ids(m_friends, account.m_id).Contains(target.m_id))
            {
                return response;
            }
            Ids(m_friendRequests, target.m_id).Add(account.m_id);
            Push(target.m_id, EEventCode.AddFriendRequest, new Rc2Cl_AddFriendRequest { m_senderAccId = account.m_id, m_senderName = account.m_name });
            response.m_success = true;
            return response;
        }

        Cl2Rc_AddFriendSuccess.Response OnAddFriendSuccess(Account account, Cl2Rc_AddFriendSuccess.Request request)
        {
            Cl2Rc_AddFriendSuccess.Response response = new Cl2Rc_AddFriendSuccess.Response();
            Account sender = AccountById(request.m_accId);
            if (sender == null || !Ids(m_friendRequests, account.m_id).Remove(sender.m_id))
            {
                return response;
            }
            Ids(m_friendRequests, sender.m_id).Remove(account.m_id);
            Ids(m_friends, account.m_id).Add(sender.m_id);
            Ids(m_friends, sender.m_id).Add(account.m_id);
            Push(account.m_id, EEventCode.ChangeFriendState, FriendState(sender, true));
            Push(sender.m_id, EEventCode.ChangeFriendState, FriendState(account, true));
            response.m_success = true;
            return response;
        }

        MMO.Common.Operations.Cl2Rc_DeleteFriend.Response OnDeleteFriend(Account account, MMO.Common.Operations.Cl2Rc_DeleteFriend.Request request)
        {
            MMO.Common.Operations.Cl2Rc_DeleteFriend.Response response = new MMO.Common.Operations.Cl2Rc_DeleteFriend.Response { m_friendId = request.m_friendId };
            if (!Ids(m_friends, account.m_id).Remove(request.m_friendId))
            {
                return response;
            }
            Ids(m_friends, request.m_friendId).Remove(account.m_id);
            Push(request.m_friendId, EEventCode.ChangeFriendState, FriendState(account, false));
            response.m_success = true;
            return response;
        }

        // ---- groups ----

        SocialGroup GroupOf(int accountId)
        {
            SocialGroup group;
            return m_groups.TryGetValue(accountId, out group) ? group : null;
        }

        // The group's slots, the leader first and free ones null.
        Rc2Cl_ChangeGroupState GroupState(SocialGroup group, EGroupStateCommand command)
        {
            GroupMemberInfo[] members = new GroupMemberInfo[GROUP_SIZE];
            for (int i = 0; i < group.m_members.Count; i++)
            {
                members[i] = new GroupMemberInfo { accountId = group.m_members[i], name = AccountById(group.m_members[i]).m_name, ready = group.m_ready.Contains(group.m_members[i]) };
            }
            return new Rc2Cl_ChangeGroupState { m_state = (byte)command, m_members = members };
        }

        void SendGroup(SocialGroup group, EGroupStateCommand command)
        {
            foreach (int id in group.m_members) Push(id, EEventCode.ChangeGroupState, GroupState(group, command));
        }

        void LeaveGroup(int accountId)
        {
            SocialGroup group = GroupOf(accountId);
            if (group == null)
            {
                return;
            }
            group.m_members.Remove(accountId);
            group.m_ready.Remove(accountId);
            m_groups.Remove(accountId);
            Push(accountId, EEventCode.ChangeGroupState, new Rc2Cl_ChangeGroupState { m_state = (byte)EGroupStateCommand.Delete });
            if (group.m_members.Count > 1)
            {
                SendGroup(group, EGroupStateCommand.Change);
                return;
            }
            foreach (int id in group.m_members)
            {
                m_groups.Remove(id);
                Push(id, EEventCode.ChangeGroupState, new Rc2Cl_ChangeGroupState { m_state = (byte)EGroupStateCommand.Delete });
            }
        }

        // Only a leader, or a player without a group, invites; the invited player must be online and without a group.
        Cl2Rc_TryAddToGroup.Response OnTryAddToGroup(Account account, Cl2Rc_TryAddToGroup.Request request)
        {
            Cl2Rc_TryAddToGroup.Response response = new Cl2Rc_TryAddToGroup.Response();
            Account target = AccountById(request.m_accId);
            SocialGroup group = GroupOf(account.m_id);
            if (target == null || target == account || !IsOnline(target.m_id) || GroupOf(target.m_id) != null
                || (group != null && (group.m_members[0] != account.m_id || group.m_members.Count >= GROUP_SIZE)))
            {
                return response;
            }
            Ids(m_groupInvites, target.m_id).Add(account.m_id);
            Push(target.m_id, EEventCode.GroupRequest, new Rc2Cl_GroupRequest { m_accId = account.m_id, m_name = account.m_name });
            response.m_success = true;
            return response;
        }

        Cl2Rc_AddToGroupSuccess.Response OnAddToGroupSuccess(Account account, Cl2Rc_AddToGroupSuccess.Request request)
        {
            Cl2Rc_AddToGroupSuccess.Response response = new Cl2Rc_AddToGroupSuccess.Response();
            SocialGroup group = GroupOf(request.m_accId);
            if (!Ids(m_groupInvites, account.m_id).Remove(request.m_accId) || GroupOf(account.m_id) != null || !IsOnline(request.m_accId)
                || (group != null && (group.m_members[0] != request.m_accId || group.m_members.Count >= GROUP_SIZE)))
            {
                return response;
            }
            bool bCreated = group == null;
            if (bCreated)
            {
                group = new SocialGroup();
                group.m_members.Add(request.m_accId);
                m_groups[request.m_accId] = group;
            }
            group.m_members.Add(account.m_id);
            m_groups[account.m_id] = group;
            foreach (int id in group.m_members)
            {
                Push(id, EEventCode.ChangeGroupState, GroupState(group, bCreated || id == account.m_id ? EGroupStateCommand.Create : EGroupStateCommand.Change));
            }
            response.m_success = true;
            return response;
        }

        // The leader's start needs a ready member; matchmaking takes it from there.
        Cl2Rc_GroupAction.Response OnGroupAction(Account account, Cl2Rc_GroupAction.Request request)
        {
            SocialGroup group = GroupOf(account.m_id);
            if (group != null)
            {
                switch (request.m_action)
                {
                    case EGroupAction.READY_YES:
                        group.m_ready.Add(account.m_id);
                        SendGroup(group, EGroupStateCommand.Change);
                        break;
                    case EGroupAction.READY_NO:
                        group.m_ready.Remove(account.m_id);
                        SendGroup(group, EGroupStateCommand.Change);
                        break;
                    case EGroupAction.Leave:
                        LeaveGroup(account.m_id);
                        break;
                    case EGroupAction.START_GAME:
                        if (group.m_members[0] == account.m_id && group.m_ready.Count > 0)
                        {
                            Console.WriteLine("Group of account " + account.m_id + " starts a game: " + string.Join(", ", group.m_members));
                            SendGroup(group, EGroupStateCommand.GAME_CREATED);
                        }
                        break;
                }
            }
            return new Cl2Rc_GroupAction.Response();
        }

        // ---- clans ----

        // The clan's respect: its members' experience.
        int ClanScore(Clan clan)
        {
            return clan.m_members.Sum(id => AccountById(id).m_xp);
        }

        Cl2Rc_TryCreateClan.Response OnTryCreateClan(Account account, Cl2Rc_TryCreateClan.Request request)
        {
            Cl2Rc_TryCreateClan.Response response = new Cl2Rc_TryCreateClan.Response { m_clanId = -1 };
            string name = request.m_name ?? "";
            string shortName = request.m_shortName ?? "";
            if (ClanOf(account.m_id) != null)
                response.m_retCode = Cl2Rc_TryCreateClan.Responses.ERR_NOT_FREE_ROOM;
            else if (!s_clanName.IsMatch(name))
                response.m_retCode = Cl2Rc_TryCreateClan.Responses.ERR_INVALID_SYM_NAME;
            else if (!s_clanShortName.IsMatch(shortName))
                response.m_retCode = Cl2Rc_TryCreateClan.Responses.ERR_INVALID_SYM_SHORTNAME;
            else if (m_clans.Values.Any(c => string.Equals(c.m_name, name, StringComparison.OrdinalIgnoreCase)))
                response.m_retCode = Cl2Rc_TryCreateClan.Responses.ERR_NAME_USED;
            else if (m_clans.Values.Any(c => string.Equals(c.m_shortName, shortName, StringComparison.OrdinalIgnoreCase)))
                response.m_retCode = Cl2Rc_TryCreateClan.Responses.ERR_SHORTNAME_USED;
            else
            {
                Clan clan = new Clan { m_id = ++m_lastClanId, m_name = name, m_shortName = shortName, m_leaderId = account.m_id, m_chatChannelId = ++m_lastChannelId };
                clan.m_members.Add(account.m_id);
                m_clans[clan.m_id] = clan;
                Console.WriteLine("Clan " + clan.m_id + " [" + shortName + "] " + name + " created by account " + account.m_id);
                SendChatState(account.m_id);
                response.m_retCode = Cl2Rc_TryCreateClan.Responses.ERR_OK;
                response.m_clanId = clan.m_id;
            }
            return response;
        }

        // Any member invites; a player without a clan joins at once.
        Cl2Rc_InviteToClan.Response OnInviteToClan(Account account, Cl2Rc_InviteToClan.Request request)
        {
            Cl2Rc_InviteToClan.Response response = new Cl2Rc_InviteToClan.Response();
            Clan clan = ClanOf(account.m_id);
            Account target = AccountById(request.m_accId);
            if (clan == null || target == null || ClanOf(target.m_id) != null)
            {
                return response;
            }
            clan.m_members.Add(target.m_id);
            SendChatState(target.m_id);
            response.m_success = true;
            return response;
        }

        // An unknown clan answers an error.
        Cl2Rc_GetClanInfo.Response OnGetClanInfo(Cl2Rc_GetClanInfo.Request request)
        {
            Clan clan;
            if (!m_clans.TryGetValue(request.m_clanId, out clan))
            {
                return null;
            }
            return new Cl2Rc_GetClanInfo.Response
            {
                m_clanId = clan.m_id, m_name = clan.m_name, m_leaderId = clan.m_leaderId, m_score = ClanScore(clan), m_clanChatChannelId = clan.m_chatChannelId,
                m_members = clan.m_members.Select(id => new Cl2Rc_GetClanInfo.MemberInfo { m_id = id, m_name = AccountById(id).m_name, m_onlineUtf = IsOnline(id) || !m_lastOnline.ContainsKey(id) ? DateTime.UtcNow : m_lastOnline[id] }).ToArray(),
            };
        }

        // The leader kicks a member, or a member kicks itself to leave; the last one out closes the clan.
        Cl2Rc_KickFromClan.Response OnKickFromClan(Account account, Cl2Rc_KickFromClan.Request request)
        {
            Cl2Rc_KickFromClan.Response response = new Cl2Rc_KickFromClan.Response();
            Clan clan;
            if (!m_clans.TryGetValue(request.m_clanId, out clan) || !clan.m_members.Contains(request.m_accId) || (request.m_accId != account.m_id && clan.m_leaderId != account.m_id))
            {
                return response;
            }
            clan.m_members.Remove(request.m_accId);
            ChatChannel channel;
            if (m_channels.TryGetValue(clan.m_chatChannelId, out channel))
            {
                channel.m_peers.RemoveAll(p => ((Account)p.UserData).m_id == request.m_accId);
            }
            if (clan.m_members.Count == 0)
            {
                m_clans.Remove(clan.m_id);
                m_channels.Remove(clan.m_chatChannelId);
            }
            else if (clan.m_leaderId == request.m_accId)
            {
                clan.m_leaderId = clan.m_members[0];
            }
            SendChatState(request.m_accId);
            response.m_success = true;
            return response;
        }

        Cl2Rc_GetTopClans.Response OnGetTopClans()
        {
            return new Cl2Rc_GetTopClans.Response
            {
                m_clans = m_clans.Values.Select(c => new Cl2Rc_GetTopClans.CashItem { m_name = c.m_name, m_members = c.m_members.Count, m_score = ClanScore(c) })
                    .OrderByDescending(c => c.m_score).ThenByDescending(c => c.m_members).ThenBy(c => c.m_name).Take(TOP_CLANS).ToArray(),
            };
        }
    }
}
