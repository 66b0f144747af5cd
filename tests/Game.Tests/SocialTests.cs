/*
 * Chat, friends, group and clan tests with two players on one reception server. One is the game
 * client, logged in through Play.Hangar. The other is OtherPlayer, a raw Photon client with its
 * own token that sends the reception's operations directly and records every event. A test drives
 * one side, then waits for the result on the other. Waits that need the second client's incoming
 * data use other.Until, which services its peer each frame, while Play.Until runs only the game's
 * frames. The assertions expect accounts to be named Player1, Player2 and so on in login order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using Reseption;
using UI;
using UI.Clan;
using UI.Group;
using UI.Social.Chat;
using UI.Social.Friends;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // The second player: a plain Photon client that logs in and sends the reception's operations.
    class OtherPlayer : PhotonClient
    {
        /// <summary>
        /// The base constructor connects and waits for the connection, then the login sends the
        /// token. A refused login makes Send return null, so reading the id throws here.
        /// </summary>
        public OtherPlayer(GameServer.Reception server, string token)
            : base("127.0.0.1:" + server.Port)
        {
            AccountId = Send<MMO.Common.Operations.Login.Response>(EOperationCode.Login,
                new MMO.Common.Operations.Login.Request { m_accessToken = token, m_protocolId = MMO.Common.Operations.Login.PROTOCOL_ID }).m_iAccountId;
        }

        /// <summary>
        /// Set only by the login; tests use it to address friend, whisper and group requests to
        /// this player.
        /// </summary>
        public int AccountId { get; private set; }

        // The response, or null when the server answers an error.
        public TResponse Send<TResponse>(EOperationCode code, object request) where TResponse : class
        {
            // Request drops any earlier response with the same code first, so the call waits for
            // the answer to this request.
            OperationResponse response = Request((byte)code, request);
            // Any return code other than Success gives null, so a caller that reads a field of the
            // result throws on a server error.
            return response.ReturnCode == (short)EOpRet.Success ? OperationCodec.Read<TResponse>(response.Parameters) : null;
        }

        public T Event<T>(EEventCode code, Func<T, bool> match)
        {
            // Calls the base class's byte overload, which waits until a recorded event of that
            // code matches and returns the latest such event.
            return Event((byte)code, match);
        }

        public SChatMessage Chat(string text)
        {
            // Waits for a chat event that carries a message with that text, then returns that
            // message out of the event's list.
            return Event<Rc2Cl_ChatMessage>(EEventCode.ChatMessage, e => e.m_messages.Any(m => m.m_strMessage == text)).m_messages.First(m => m.m_strMessage == text);
        }
    }

    public class SocialTests : ServerTest
    {
        /// <summary>
        /// Each row is its name text and its message text joined by a space, in the list's child
        /// order; a name "Player2:" with a message "Hi" reads "Player2: Hi".
        /// </summary>
        static string[] Lines(ChatView chat)
        {
            return chat.m_messagesList.GetComponentsInChildren<MessageView>().Select(m => m.m_name.text + " " + m.m_message.text).ToArray();
        }

        /// <summary>
        /// FindObjectOfType returns an active object of that type, or null when there is none.
        /// </summary>
        static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        ChatView OpenChat(SelectCharacterScreen screen)
        {
            // The social button opens the panel with the chat and the friends views; two frames
            // let it appear before the lookup.
            screen.OnPressShowSocialBtn();
            Play.Frames(2);
            return Find<ChatView>();
        }

        // Another player who becomes the player's friend.
        OtherPlayer Befriend(string token)
        {
            // The other player asks for the friendship and the game accepts it through the
            // operation, not the popup. The call returns once the other side has seen itself made
            // a friend.
            OtherPlayer other = new OtherPlayer(m_server, token);
            other.Send<Cl2Rc_TryAddFriend.Response>(EOperationCode.TryAddFriend, new Cl2Rc_TryAddFriend.Request { m_accId = RcClient.Instance.Rc.AccountId });
            Cl2Rc_AddFriendSuccess.SendRequest(RcClient.Instance.Rc, other.AccountId, null);
            other.Event<Rc2Cl_ChangeFriendState>(EEventCode.ChangeFriendState, s => s.m_friend);
            return other;
        }

        [Fact]
        public void ChatRelaysTheGlobalChannelWithItsHistoryAndWhispersWithUnreadMarks()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            other.Send<Cl2Rc_ChatState.Response>(EOperationCode.ChatState, new Cl2Rc_ChatState.Request { m_channelId = 1, m_state = EChatSatet.Open });
            // The other player opens channel 1 and writes there before the game's chat is open.
            other.Send<Cl2Rc_ChatMessage.Response>(EOperationCode.ChatMessage, new Cl2Rc_ChatMessage.Request { m_channelId = 1, m_strMessage = "Before you came" });
            ChatView chat = OpenChat(screen);
            // Opening the chat brings in the earlier message as history.
            Assert.True(other.Until(() => Lines(chat).SequenceEqual(new[] { "Player2: Before you came" })));

            chat.m_input.text = "Hello";
            chat.OnSubmitMessage();
            // Sending clears the input at once.
            Assert.Equal("", chat.m_input.text);
            Assert.Equal("Player1", other.Chat("Hello").m_strName);
            Assert.True(other.Until(() => Lines(chat).Last() == "Player1: Hello"));

            // A whisper is addressed by using the receiver's account id as its channel id.
            other.Send<Cl2Rc_ChatMessage.Response>(EOperationCode.ChatMessage, new Cl2Rc_ChatMessage.Request { m_channelId = RcClient.Instance.Rc.AccountId, m_eType = EChatMessageType.Whisper, m_strMessage = "psst" });
            // An unread whisper adds the sender's id to the client's unread set, and the friends
            // bar shows its mark.
            Assert.True(other.Until(() => RcClient.Instance.Rc.NotReadedMessages.Contains(other.AccountId)));
            Assert.True(Find<FriendsDlg>().m_unreadableMessage.gameObject.activeSelf);
            // Opening the whisper channel shows only that conversation and empties the unread set.
            chat.OpenChannel(EChatMessageType.Whisper, other.AccountId, "Player2");
            Play.Frames(2);
            Assert.Equal(new[] { "Player2: psst" }, Lines(chat));
            Assert.Empty(RcClient.Instance.Rc.NotReadedMessages);

            chat.m_input.text = "hi back";
            chat.OnSubmitMessage();
            SChatMessage whisper = other.Chat("hi back");
            // The whisper as received carries the sender's account id as its channel, the mirror
            // of the one sent above.
            Assert.Equal((EChatMessageType.Whisper, RcClient.Instance.Rc.AccountId), (whisper.m_eType, whisper.m_iChannelId));
            Assert.True(other.Until(() => Lines(chat).SequenceEqual(new[] { "Player2: psst", "Player1: hi back" })));
        }

        [Fact]
        public void ChatColoursModeratorsAndSystemAccountsAndTheNameMenuRepliesAndAddsAFriend()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            ChatView chat = OpenChat(screen);
            // The account type is changed on the server between the two messages, so each message
            // takes the type it was sent with, and each gets its own colour around the name.
            m_server.SetAccountType(other.AccountId, EAccountType.Moder);
            other.Send<Cl2Rc_ChatMessage.Response>(EOperationCode.ChatMessage, new Cl2Rc_ChatMessage.Request { m_channelId = 1, m_strMessage = "Behave" });
            m_server.SetAccountType(other.AccountId, EAccountType.System);
            other.Send<Cl2Rc_ChatMessage.Response>(EOperationCode.ChatMessage, new Cl2Rc_ChatMessage.Request { m_channelId = 1, m_strMessage = "Server restarts soon" });
            Assert.True(other.Until(() => Lines(chat).SequenceEqual(new[] { "<color=#FF0000>Player2</color>: Behave", "<color=#AAFF00>Player2</color>: Server restarts soon" })));

            // The first row's name button opens the name menu.
            chat.m_messagesList.GetComponentInChildren<MessageView>().m_buttonCkickToName.onClick.Invoke();
            Assert.True(chat.m_menu.gameObject.activeSelf);
            chat.OnPressTurnTo();
            // Turn to writes the name and a comma into the input.
            Assert.Equal("Player2, ", chat.m_input.text);
            // The menu's target is set directly before the friend invite, which reaches the other
            // player as a request from Player1.
            chat.OnPressName(other.AccountId, "Player2");
            chat.OnPressInviteToFriend();
            Assert.Equal("Player1", other.Event<Rc2Cl_AddFriendRequest>(EEventCode.AddFriendRequest, r => true).m_senderName);
        }

        [Fact]
        public void AModeratorsBanShowsTheNoticeAndKeepsThePlayerOutOfTheChannel()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            ChatView chat = OpenChat(screen);
            other.Send<Cl2Rc_ChatState.Response>(EOperationCode.ChatState, new Cl2Rc_ChatState.Request { m_channelId = 1, m_state = EChatSatet.Open });
            // A ban sent by the game client, which is not a moderator, leaves the other player
            // able to write to the channel.
            RcClient.Instance.Rc.TryBanChat(1, "Player2", "", 1, other.AccountId);
            Assert.True(other.Send<Cl2Rc_ChatMessage.Response>(EOperationCode.ChatMessage, new Cl2Rc_ChatMessage.Request { m_channelId = 1, m_strMessage = "Not banned" }).m_success);

            m_server.SetAccountType(other.AccountId, EAccountType.Moder);
            // The other player, now a moderator, bans the game's account for 2 hours.
            Cl2Rc_BanChat.Request ban = new Cl2Rc_BanChat.Request { m_channelId = 1, m_userName = "Player1", m_message = "spam", m_hours = 2, m_accId = RcClient.Instance.Rc.AccountId };
            Assert.True(other.Send<Cl2Rc_BanChat.Response>(EOperationCode.BanChat, ban).m_success);
            Assert.True(other.Until(() => RcClient.Instance.Rc.ChatBannedMinutesTime > 0));
            // Two hours give 120 minutes; 119 allows for time passing before the client reads it.
            Assert.InRange(RcClient.Instance.Rc.ChatBannedMinutesTime, 119, 120);
            // The ban notice shows in the chat as a message from System.
            Assert.Equal("<color=#FF0000>System</color>: Player 'Player1' is banned from the chat.", Lines(chat).Last());

            chat.m_input.text = "Still here";
            chat.OnSubmitMessage();
            Play.Frames(2);
            // Writing while banned adds a local notice and keeps the input text, which a normal
            // send clears.
            Assert.StartsWith("<color=#FF0000>System</color>: You are banned from the chat until ", Lines(chat).Last());
            Assert.Equal("Still here", chat.m_input.text);
            Cl2Rc_ChatMessage.Response refused = null;
            // The message is also sent directly, past the view, and the server refuses it as well.
            Cl2Rc_ChatMessage.SendRequest(RcClient.Instance.Rc, 1, EChatMessageType.EChatMessageType_Group, "Sneaky", (handler, ret) => refused = (Cl2Rc_ChatMessage.Response)handler.GetResponse());
            Assert.True(Play.Until(() => refused != null));
            Assert.False(refused.m_success);
        }

        [Fact]
        public void AFriendRequestAcceptedInThePopupShowsBothOnlineAndGoingOfflineOrRemovingUpdatesTheList()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            ChatView chat = OpenChat(screen);
            Assert.True(other.Send<Cl2Rc_TryAddFriend.Response>(EOperationCode.TryAddFriend, new Cl2Rc_TryAddFriend.Request { m_accId = RcClient.Instance.Rc.AccountId }).m_success);
            FriendRequestMessageBox popup = Find<FriendRequestMessageBox>();
            // The wait is on the popup's alpha reaching 1.
            Assert.True(other.Until(() => popup.m_canvasGroup.alpha == 1f));
            Assert.Equal("Player2", popup.m_frienName.text);
            // Accepting in the popup sends the other player a state with Player1 as an online
            // friend.
            popup.OnPressOk();
            Rc2Cl_ChangeFriendState state = other.Event<Rc2Cl_ChangeFriendState>(EEventCode.ChangeFriendState, s => true);
            Assert.Equal(("Player1", true, true), (state.m_name, state.m_friend, state.m_online));
            FriendsDlg bar = Find<FriendsDlg>();
            Assert.True(other.Until(() => bar.m_onlineStatus.text == "Friends online: 1/1"));
            FriendListItem row = Find<FriendList>().m_content.GetComponentInChildren<FriendListItem>();
            Assert.Equal(("Player2", true), (row.m_name.text, row.Online));

            // Disconnecting the other player turns the count to 0 of 1 and marks its row offline.
            other.Disconnect();
            Assert.True(Play.Until(() => bar.m_onlineStatus.text == "Friends online: 0/1"));
            Assert.True(row.m_offline.gameObject.activeSelf);
            // A new client with the same token logs the same account back in, and the row turns
            // online again.
            other = new OtherPlayer(m_server, "other");
            Assert.True(other.Until(() => row.Online && bar.m_onlineStatus.text == "Friends online: 1/1"));

            // Clicking the row opens the whisper with that friend in the chat.
            Play.Click(row);
            Assert.Equal("Player2", chat.m_headerChatName.text);
            // Removing the friend tells the other player it is no longer a friend and shown as
            // offline, and empties the list.
            Find<FriendList>().OnPressRemoveFriend();
            Assert.False(other.Event<Rc2Cl_ChangeFriendState>(EEventCode.ChangeFriendState, s => !s.m_friend).m_online);
            Assert.True(other.Until(() => Find<FriendList>().m_content.childCount == 0 && bar.m_onlineStatus.text == "Friends online: 0/0"));
        }

        [Fact]
        public void TheFriendListPutsOnlineFriendsFirst()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            // The second player is befriended first and then goes offline, so befriending order
            // alone would list it first.
            foreach (string token in new[] { "second", "third" })
            {
                OtherPlayer other = Befriend(token);
                if (token == "second")
                {
                    other.Disconnect();
                }
            }
            Assert.True(Play.Until(() => RcClient.Instance.Rc.Friends.Count(f => f.online) == 1));
            OpenChat(screen);
            // Online friends come first, so Player3 is listed before Player2.
            Assert.Equal(new[] { "Player3", "Player2" }, Find<FriendList>().m_content.GetComponentsInChildren<FriendListItem>().Select(r => r.FriendName));
        }

        [Fact]
        public void AGroupReadiesUpAndTheLeadersStartSendsItToTheLobby()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            ChatView chat = OpenChat(screen);
            // Opening a whisper with the other player makes it the target of the group invite.
            chat.OpenChannel(EChatMessageType.Whisper, other.AccountId, "Player2");
            chat.OnPressAddToGroup();
            Assert.Equal("Player1", other.Event<Rc2Cl_GroupRequest>(EEventCode.GroupRequest, r => true).m_name);
            // The other player accepts; the group shows, and the ready button appears for the
            // game's account.
            Assert.True(other.Send<Cl2Rc_AddToGroupSuccess.Response>(EOperationCode.AddToGroupSuccess, new Cl2Rc_AddToGroupSuccess.Request { m_accId = RcClient.Instance.Rc.AccountId }).m_success);
            GroupDlg group = Find<GroupDlg>();
            Assert.True(other.Until(() => group.m_canvasGroup.alpha == 1f && screen.m_readyBtn.gameObject.activeSelf));
            Assert.Equal(new[] { "Player1", "Player2" }, group.m_arSlots.Where(s => s.m_name.gameObject.activeSelf).Select(s => s.m_name.text));
            // The third slot shows as free.
            Assert.True(group.m_arSlots[2].m_stateFree.gameObject.activeSelf);

            Play.Click("SelectCharacterScreen/m_readyBtn");
            Assert.True(other.Until(() => group.m_arSlots[0].m_stateReady.gameObject.activeSelf));
            // After the leader's ready, neither the ready button nor the start button shows until
            // the member is ready too.
            Assert.False(screen.m_readyBtn.gameObject.activeSelf || screen.m_startBtn.gameObject.activeSelf);
            other.Send<Cl2Rc_GroupAction.Response>(EOperationCode.GroupAction, new Cl2Rc_GroupAction.Request { m_action = EGroupAction.READY_YES });
            Assert.True(other.Until(() => screen.m_startBtn.gameObject.activeSelf));

            // The leader's start creates the game for the group and loads the Lobby level.
            Play.Click("SelectCharacterScreen/m_startBtn");
            other.Event<Rc2Cl_ChangeGroupState>(EEventCode.ChangeGroupState, s => s.m_state == (byte)EGroupState.GAME_CREATED);
            Assert.True(Play.Until(() => Application.loadedLevelName == "Lobby"));
        }

        [Fact]
        public void AGroupInviteAcceptedInThePopupMakesAMemberWhoReadiesAndLeaves()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            // This time the other player invites; accepting in the popup puts the game's account
            // into its group, with the other player as Members[0].
            Assert.True(other.Send<Cl2Rc_TryAddToGroup.Response>(EOperationCode.TryAddToGroup, new Cl2Rc_TryAddToGroup.Request { m_accId = RcClient.Instance.Rc.AccountId }).m_success);
            GroupRequestMessageBox popup = Find<GroupRequestMessageBox>();
            Assert.True(other.Until(() => popup.m_canvasGroup.alpha == 1f));
            Assert.Equal("Player2", popup.m_frienName.text);
            popup.OnPressOk();
            Assert.True(other.Until(() => RcClient.Instance.Rc.Group != null && screen.m_readyBtn.gameObject.activeSelf));
            Assert.Equal(other.AccountId, RcClient.Instance.Rc.Group.Members[0].accountId);

            Play.Click("SelectCharacterScreen/m_readyBtn");
            // The member's ready reaches the leader as slot 1 ready, and the game then offers not
            // ready.
            Assert.True(other.Event<Rc2Cl_ChangeGroupState>(EEventCode.ChangeGroupState, s => s.m_members != null && s.m_members[1] != null && s.m_members[1].ready).m_members[1].name == "Player1");
            Assert.True(other.Until(() => screen.m_notReadyBtn.gameObject.activeSelf));
            // Leaving deletes the group for the leader too, and the game returns to the start
            // button with no group.
            Find<GroupDlg>().OnPressExitGroup();
            other.Event<Rc2Cl_ChangeGroupState>(EEventCode.ChangeGroupState, s => s.m_state == (byte)MMO.Common.NetData.EGroupStateCommand.Delete);
            Assert.True(other.Until(() => RcClient.Instance.Rc.Group == null && screen.m_startBtn.gameObject.activeSelf));
        }

        // Player 1 creates the clan and takes the other player in from the chat's name menu.
        OtherPlayer ClanOfTwo(SelectCharacterScreen screen, out ClanDlg clans)
        {
            OtherPlayer other = new OtherPlayer(m_server, "other");
            screen.OnPressOpenClansDlg();
            clans = Find<ClanDlg>();
            // Before the clan exists, the My clan button is disabled.
            Assert.False(clans.m_myClanBtn.interactable);
            clans.OnPressCreateClan();
            CreateClanDlg create = Find<CreateClanDlg>();
            create.m_clanName.text = "Iron Wolves";
            create.m_clanShortName.text = "IW";
            create.OnPressCreateClan();
            // Creation closes the dialog and fills the client's clan info.
            Assert.True(Play.Until(() => !create.gameObject.activeSelf && RcClient.Instance.Rc.ClanInfo != null));
            ChatView chat = OpenChat(screen);
            chat.OnPressName(other.AccountId, "Player2");
            chat.OnPressInviteToClan();
            // The other player's chat event carrying the new clan's id shows that the invite made
            // it a member.
            other.Event<Rc2Cl_ChatMessage>(EEventCode.ChatMessage, e => e.m_clanId == RcClient.Instance.Rc.ClanId);
            // The clan dialog is closed and opened again so its buttons reflect the membership: My
            // clan enabled, Create disabled.
            clans.OnPressExit();
            screen.OnPressOpenClansDlg();
            Assert.True(clans.m_myClanBtn.interactable && !clans.m_createClanBtn.interactable);
            return other;
        }

        [Fact]
        public void AClanTakesAnInvitedMemberAndShowsInMyClanAndTheTopClans()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            ClanDlg clans;
            OtherPlayer other = ClanOfTwo(screen, out clans);
            TopClansViewItem top = null;
            // The top clans view fills after a reply, so the wait assigns the first item once it
            // exists.
            Assert.True(other.Until(() => (top = Find<TopClansView>().GetComponentInChildren<TopClansViewItem>()) != null));
            // The only clan ranks 1, with two members and no respect.
            Assert.Equal(("1", "Iron Wolves", "2", "0"), (top.m_position.text, top.m_name.text, top.m_mambers.text, top.m_respect.text));

            clans.OnPressMyClan();
            MyClanInfo myClan = Find<MyClanInfo>();
            Assert.True(Play.Until(() => myClan.m_info.text == "Iron Wolves    Level: 1\nRespect: 0\nLeader: Player1"));
            MembersListItem[] members = myClan.m_members.GetComponentsInChildren<MembersListItem>();
            Assert.Equal(new[] { "Player1", "Player2" }, members.Select(m => m.m_name.text));
            // Every member row, the leader's included, shows a kick button.
            Assert.True(members.All(m => m.m_kick.gameObject.activeSelf));
        }

        [Fact]
        public void TheClanChatReachesMembersAndTheLeaderKicksAndLeaves()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            ClanDlg clans;
            OtherPlayer other = ClanOfTwo(screen, out clans);
            // The clan's chat channel comes from the clan info; the other player opens it so clan
            // messages reach it.
            int channelId = RcClient.Instance.Rc.ClanInfo.m_clanChatChannelId;
            other.Send<Cl2Rc_ChatState.Response>(EOperationCode.ChatState, new Cl2Rc_ChatState.Request { m_channelId = channelId, m_state = EChatSatet.Open });
            ChatView chat = Find<ChatView>();
            chat.OnPressClanChat();
            chat.m_input.text = "Clan only";
            chat.OnSubmitMessage();
            // The clan message reaches the other player on that channel.
            Assert.Equal(channelId, other.Chat("Clan only").m_iChannelId);

            clans.OnPressMyClan();
            MyClanInfo myClan = Find<MyClanInfo>();
            Assert.True(Play.Until(() => myClan.m_members.GetComponentsInChildren<MembersListItem>().Length == 2));
            // Kicking the second row removes the other player, who then gets a chat event with
            // clan id -1.
            Play.Click(myClan.m_members.GetComponentsInChildren<MembersListItem>()[1].m_kick);
            other.Event<Rc2Cl_ChatMessage>(EEventCode.ChatMessage, e => e.m_clanId == -1);
            Assert.True(Play.Until(() => myClan.m_members.GetComponentsInChildren<MembersListItem>().Select(m => m.m_name.text).SequenceEqual(new[] { "Player1" })));

            // Leaving closes the clan dialog at once; the client clears its clan id and info after
            // the reply.
            myClan.OnPressLeave();
            Assert.False(clans.gameObject.activeSelf);
            Assert.True(Play.Until(() => RcClient.Instance.Rc.ClanId == -1 && RcClient.Instance.Rc.ClanInfo == null));
            // With its last member gone, the clan no longer appears in the top clans.
            Assert.Empty(other.Send<Cl2Rc_GetTopClans.Response>(EOperationCode.GetTopClans, new Cl2Rc_GetTopClans.Request()).m_clans);
        }

        [Fact]
        public void CreatingAClanShowsTheServersErrors()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            OtherPlayer other = new OtherPlayer(m_server, "other");
            Cl2Rc_TryCreateClan.Request wolves = new Cl2Rc_TryCreateClan.Request { m_name = "Iron Wolves", m_shortName = "IW" };
            // The other player first creates Iron Wolves (IW), so the checks below have a clan to
            // clash with.
            Assert.Equal(Cl2Rc_TryCreateClan.Responses.ERR_OK, other.Send<Cl2Rc_TryCreateClan.Response>(EOperationCode.TryCreateClan, wolves).m_retCode);
            screen.OnPressOpenClansDlg();
            Find<ClanDlg>().OnPressCreateClan();
            CreateClanDlg create = Find<CreateClanDlg>();
            // Each attempt is a name, a short name and the expected error text, with an empty text
            // meaning success. Names clash regardless of case: "iron wolves" and "iw" both hit the
            // existing clan. The last attempt follows a success and is refused with the VIP
            // message.
            foreach (string[] attempt in new[]
            {
                new[] { "Iron#Cats", "IC", "Invalid symbol in NAME!" },
                new[] { "Iron Cats", "I-C", "Invalid symbol in SHORT NAME!" },
                new[] { "iron wolves", "IWO", "A clan with that NAME already exists!" },
                new[] { "Iron Cats", "iw", "A clan with that SHORT NAME already exists!" },
                new[] { "Iron Cats", "IC", "" },
                new[] { "Iron Dogs", "ID", "You Not VIP!" },
            })
            {
                // The dialog is shown again and its error cleared each time, since a success
                // closes the dialog and a stale error could pass the check.
                create.gameObject.SetActive(true);
                create.m_err.text = "";
                create.m_clanName.text = attempt[0];
                create.m_clanShortName.text = attempt[1];
                create.OnPressCreateClan();
                // The waiter hides once the server's reply is handled, so the error is read only
                // after that.
                Assert.True(Play.Until(() => !create.m_waiter.gameObject.activeSelf));
                Assert.Equal(attempt[2], create.m_err.text);
            }
            // Only the two clans that were created appear in the top list.
            Assert.Equal(new[] { "Iron Cats", "Iron Wolves" }, other.Send<Cl2Rc_GetTopClans.Response>(EOperationCode.GetTopClans, new Cl2Rc_GetTopClans.Request()).m_clans.Select(c => c.m_name));
        }

        [Fact]
        public void AFriendComingOnlineMovesToTheTopOfTheOpenList()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            // Both friends are made and go offline right away.
            Befriend("second").Disconnect();
            Befriend("third").Disconnect();
            Assert.True(Play.Until(() => RcClient.Instance.Rc.Friends.Count == 2 && RcClient.Instance.Rc.Friends.All(f => !f.online)));
            OpenChat(screen);
            // Logging the third player back in moves its row to the top of the open list.
            new OtherPlayer(m_server, "third");
            Assert.True(Play.Until(() => Find<FriendList>().m_content.GetComponentInChildren<FriendListItem>().FriendName == "Player3"));
        }
    }
}
