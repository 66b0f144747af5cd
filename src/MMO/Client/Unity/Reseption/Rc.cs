/*
 * Keeps the client's connection to the reception server and the account state the server pushes
 * over it. Init starts connecting through a Peer, and Update services that peer. The peer reports
 * back through the IPhotonPeerListener methods: status changes, operation responses handed back to
 * the peer, and events. Events fill the account fields, group, question queue, rewards and sales
 * offer, and are passed on through the public Action fields. Event codes not handled here go to
 * OnSocialEvent. Purchases and other requests go out through SendOperation with a response handler
 * and a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity.Reseption
{
    public enum ERcConnectState
    {
        Disconnected,
        Connecting,
        Connected,
        /// <summary>
        /// Managed and eDisconnected are aliases with the same values as Connected and
        /// Disconnected, so a switch can name only one of each pair.
        /// </summary>
        Managed = Connected,
        eDisconnected = Disconnected,
    }

    // The reception server connection.
    public partial class Rc : IPhotonPeerListener
    {
        /// <summary>
        /// Told of connect, disconnect and login; it is called unchecked, so it must not be null.
        /// </summary>
        IRcListener m_listener;
        Core.GameSettings m_settings;
        /// <summary>
        /// Null until Init; Update skips it then, but SendOperation and OnStatusChanged dereference
        /// it directly.
        /// </summary>
        Peer m_peer;
        /// <summary>
        /// The unix time in seconds at which VIP ends, taken from the AccountInfo event;
        /// VipEndSecondsTime derives the time left from it.
        /// </summary>
        int m_vipEndUnixTime;

        /// <summary>
        /// Registers itself as Instance, so the last Rc built is the one others reach. Every list
        /// starts empty, so readers see no null before the first AccountInfo event.
        /// </summary>
        public Rc(IRcListener listener, Core.GameSettings settings)
        {
            Instance = this;
            m_listener = listener;
            m_settings = settings;
            ConnectState = ERcConnectState.Disconnected;
            Items = new List<StaticData.item>();
            Tasks = new List<Rc2Cl_QuestionTask>();
            Rewards = new List<Rc2Cl_HaveReward>();
            Top5Info = new Top5Info();
            GameServers = new List<GameServerInfo>();
        }

        public static Rc Instance { get; private set; }

        public ERcConnectState ConnectState { get; private set; }

        public int AccountId { get; private set; }
        public string UserName { get; set; }
        public int Money { get; set; }
        public int Golds { get; set; }
        public int Xp { get; private set; }
        public int AccountCreateSecondsTime { get; private set; }
        // The VIP time left, in seconds.
        public int VipEndSecondsTime
        {
            // Example: an end of 1000 and a current time of 940 give 60; a current time of 1100
            // gives -100, clamped to 0, so IsVip turns false with no new event.
            get { return Math.Max(0, (int)(m_vipEndUnixTime - DateTimeOffset.UtcNow.ToUnixTimeSeconds())); }
        }
        public float LoginTime { get; private set; }
        /// <summary>
        /// Replaced by a fresh list on each AccountInfo event, so a reference taken earlier keeps
        /// the old contents.
        /// </summary>
        public List<StaticData.item> Items { get; private set; }
        public List<Rc2Cl_QuestionTask> Tasks { get; private set; }
        internal int OpenQuestions { get; set; }
        public Group Group { get; private set; }
        public List<GameServerInfo> GameServers { get; internal set; }
        public ActiveUpgradeInfo ActiveUpgrade { get; internal set; }
        public SalesInfo SalesInfo { get; set; }
        public List<Rc2Cl_HaveReward> Rewards { get; private set; }
        public Top5Info Top5Info { get; private set; }

        public Action<Rc2Cl_ChangeGroupState> OnChangeGroupState;
        public Action<Rc2Cl_QuestionTask> OnServerQuestionTask;
        public Action<string, string> OnRequestJoinGame;
        public Action<Rc2Cl_HaveReward> OnHaveReward;
        public Action OnGift;

        // VIP while the paid time has not run out.
        public bool IsVip
        {
            get { return VipEndSecondsTime > 0; }
        }

        public bool IsHaveWeapon(int weaponId)
        {
            // Items whose weapon_id is missing or null are skipped; an empty list gives false.
            return Items.Any(item => item.weapon_id != null && !item.weapon_id.IsNull && item.weapon_id.Value == weaponId);
        }

        public bool IsHaveCustomItem(int customItemId)
        {
            return Items.Any(item => item.custom_item_id != null && !item.custom_item_id.IsNull && item.custom_item_id.Value == customItemId);
        }

        public void TryBuyVehicle(int vehicleId, string tid, string purchaseToken, string token, Action<IOperationHandler, EOpRet> callback)
        {
            TryBuyVehicle.Request request = new TryBuyVehicle.Request { m_iVehicleId = vehicleId, m_tid = tid, m_purchaseToken = purchaseToken, m_token = token };
            SendOperation(EOperationCode.TryBuyVehicle, request, new TryBuyVehicle.Handler(), callback);
        }

        public void TryBuyGold(int count, Action<IOperationHandler, EOpRet> callback)
        {
            SendOperation(EOperationCode.BuyGolds, new Cl2Sv_BuyGolds.Request { m_iCount = count }, new Cl2Sv_BuyGolds.Handler(), callback);
        }

        public void TryBuyMoney(int amount, string tid, string purchaseToken, Action<IOperationHandler, EOpRet> callback)
        {
            SendOperation(EOperationCode.BuyMoney, new Cl2Sv_BuyGolds.Request { m_iCount = amount, m_tid = tid, m_purchaseToken = purchaseToken }, new Cl2Sv_BuyGolds.Handler(), callback);
        }

        /// <summary>
        /// The peer is kept even when Connect returns false, and ConnectState then stays
        /// Disconnected. Connected is set only later, by OnStatusChanged.
        /// </summary>
        public bool Init(Peer peer)
        {
            m_peer = peer;
            bool bStarted = peer.Connect(m_settings.ServerAddress, m_settings.ApplicationName);
            if (bStarted)
            {
                ConnectState = ERcConnectState.Connecting;
            }
            return bStarted;
        }

        /// <summary>
        /// Call it regularly; before Init it does nothing.
        /// </summary>
        public void Update()
        {
            if (m_peer != null)
            {
                m_peer.Service();
            }
        }

        /// <summary>
        /// Needs Init first. The operation code is sent as its byte value, and the handler and
        /// callback go to the peer with the request. Responses come back to the peer through
        /// OnOperationResponse.
        /// </summary>
        public void SendOperation<TResponse>(EOperationCode code, object request, OperationHandler<TResponse> handler, Action<IOperationHandler, EOpRet> callback)
        {
            m_peer.SendOperation((byte)code, request, handler, callback);
        }

        /// <summary>
        /// AccountId and LoginTime (Unity time in seconds) are set before the listener is told, so
        /// the listener already sees them.
        /// </summary>
        internal void OnLogin(int iAccountId, string strToken)
        {
            AccountId = iAccountId;
            LoginTime = UnityEngine.Time.time;
            m_listener.OnLogining(iAccountId, strToken);
        }

        public void DebugReturn(DebugLevel level, string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void OnStatusChanged(StatusCode statusCode)
        {
            // Any status other than Connect, errors included, counts as a disconnect.
            if (statusCode == StatusCode.Connect)
            {
                ConnectState = ERcConnectState.Connected;
                m_listener.OnConnect();
            }
            else
            {
                ConnectState = ERcConnectState.Disconnected;
                m_peer.ClearPending();
                // The server asks the unanswered questions again at the next login.
                Tasks.Clear();
                OpenQuestions = 0;
                m_listener.OnDisconnect(statusCode);
            }
        }

        public void OnOperationResponse(OperationResponse operationResponse)
        {
            m_peer.DispatchResponse(operationResponse);
        }

        public void OnEvent(EventData eventData)
        {
            // Each event's parameters are decoded with OperationCodec into its payload type before
            // they are used.
            switch ((EEventCode)eventData.Code)
            {
                case EEventCode.AccountInfo:
                    Rc2Cl_AccountInfo account = OperationCodec.Read<Rc2Cl_AccountInfo>(eventData.Parameters);
                    UserName = account.m_name;
                    Money = account.m_money;
                    Golds = account.m_golds;
                    Xp = account.m_xp;
                    AccountCreateSecondsTime = account.m_createSecondsTime;
                    // Kept as the unix time at which VIP ends.
                    m_vipEndUnixTime = account.m_vipEndSecondsTime;
                    // A copy of the sent items replaces the list.
                    Items = new List<StaticData.item>(account.m_items);
                    break;
                case EEventCode.ChangeGroupState:
                    Rc2Cl_ChangeGroupState groupState = OperationCodec.Read<Rc2Cl_ChangeGroupState>(eventData.Parameters);
                    // A Delete command drops the group; any other command builds a new Group from
                    // the member list. Group is set before the handler runs, so the handler sees
                    // the new state.
                    Group = groupState.m_state == (byte)EGroupStateCommand.Delete ? null : new Group { Members = groupState.m_members };
                    if (OnChangeGroupState != null)
                    {
                        OnChangeGroupState(groupState);
                    }
                    break;
                case EEventCode.QuestionTask:
                    Rc2Cl_QuestionTask task = OperationCodec.Read<Rc2Cl_QuestionTask>(eventData.Parameters);
                    // One question is open at a time: the later ones wait in Tasks until it is answered.
                    if (++OpenQuestions == 1 && OnServerQuestionTask != null)
                    {
                        OnServerQuestionTask(task);
                    }
                    else
                    {
                        // Also reached when no handler is set: the task is queued even though it
                        // counts as open. Example: three questions in a row give counts 1, 2 and
                        // 3; only the first is shown, and the other two wait in Tasks.
                        Tasks.Add(task);
                    }
                    break;
                case EEventCode.RequestJoinGame:
                    Rc2Cl_RequestJoinGame join = OperationCodec.Read<Rc2Cl_RequestJoinGame>(eventData.Parameters);
                    if (OnRequestJoinGame != null)
                    {
                        OnRequestJoinGame(join.m_host, join.m_level);
                    }
                    break;
                case EEventCode.HaveReward:
                    Rc2Cl_HaveReward reward = OperationCodec.Read<Rc2Cl_HaveReward>(eventData.Parameters);
                    // Rewards only grows here, and the reward is kept even when no handler is set.
                    Rewards.Add(reward);
                    if (OnHaveReward != null)
                    {
                        OnHaveReward(reward);
                    }
                    break;
                case EEventCode.SalesInfo:
                    SalesInfo = OperationCodec.Read<SalesInfo>(eventData.Parameters);
                    break;
                case EEventCode.Gift:
                    // The gift's golds go to the game object, not to Golds; the OnGift handler
                    // reads them there.
                    Core.Game.Instance.Gift = OperationCodec.Read<Rc2Cl_Gift>(eventData.Parameters).m_golds;
                    if (OnGift != null)
                    {
                        OnGift();
                    }
                    break;
                default:
                    // Every code not listed above goes here, such as the chat and friend events.
                    OnSocialEvent(eventData);
                    break;
            }
        }

        // The social events: chat, friends, groups and clans.
        partial void OnSocialEvent(EventData eventData);
    }
}
