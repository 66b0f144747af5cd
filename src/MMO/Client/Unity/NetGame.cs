/*
 * Sits between the Photon peer and the game's battle world. The constructor fixes the address and
 * chooses a local or a network peer, then fills one empty table per item type. From then on, each
 * Update pumps the peer so its status, answers and events come back into the listener methods
 * here. OnEvent decodes each event with OperationCodec and either creates or destroys items or
 * hands a change to the item with that id. Items live in two indexes kept in step, one flat by id
 * and one by type then id. Game-wide events only go out through the public Action fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ExitGames.Client.Photon;
using UnityEngine;
using MMO.Common;
using MMO.Common.Mathv;
using MMO.Common.NetData;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.World.Rules;
using MMO.Client.Unity.World.Objects;

namespace MMO.Client.Unity
{
    // The battle server connection. It connects to the settings' server address ("host[:port]", the battle port by
    // default), is serviced every frame, turns the server's events into the items of the battle world and their
    // changes, and sends the Cl2Sv_* operations.
    public class NetGame : IPhotonPeerListener
    {
        /// <summary>
        /// Appended only when the address has no colon, so "host" becomes "host:5055" while
        /// "host:6000" is kept as it is.
        /// </summary>
        const int DEFAULT_PORT = 5055;

        /// <summary>
        /// Overwritten by every constructor and never reset in this class, so Instance points at
        /// the newest connection even after it drops.
        /// </summary>
        static NetGame s_instance;

        Core.GameSettings m_settings;
        Peer m_peer;
        /// <summary>
        /// Flat id index over every type; FindItem reads only this one, so CreateItem and
        /// DestroyItem must update it together with Items.
        /// </summary>
        Dictionary<int, Item> m_items = new Dictionary<int, Item>();

        public NetGame(Core.GameSettings settings)
        {
            s_instance = this;
            m_settings = settings;
            // IndexOf returns -1 when there is no colon; that is the only case that adds
            // DEFAULT_PORT.
            LastServer = settings.ServerAddress.IndexOf(':') < 0 ? settings.ServerAddress + ":" + DEFAULT_PORT : settings.ServerAddress;
            // IsLocalGame is read once here, so changing it later does not affect this instance;
            // both choices are stored as a Peer.
            m_peer = NetSettings.IsLocalGame
                ? new MMO.Client.Unity.LocalGame.PeerLocalServer(this, ConnectionProtocol.Udp, true)
                : new Peer(this, ConnectionProtocol.Udp, true);
            Scene = new Scene();
            Items = new Dictionary<EItemType, Dictionary<int, Item>>();
            // Pre-filling one table per enum value lets TryGetItem, CreateItem and DestroyItem
            // index Items[type] without a missing-key check.
            foreach (EItemType type in Enum.GetValues(typeof(EItemType)))
            {
                Items[type] = new Dictionary<int, Item>();
            }
            Behaviours.NetGameBehaviour.Require();
        }

        // The connection made last.
        public static NetGame Instance
        {
            get { return s_instance; }
        }

        // The address connected to.
        public string LastServer { get; private set; }
        public bool IsConnected { get; private set; }
        // Round trip of the last answered operation, in milliseconds.
        public int PingTime { get; private set; }
        // The player of this client.
        public MyItem Avatar { get; private set; }
        // The items of the world by kind, each by id.
        public Dictionary<EItemType, Dictionary<int, Item>> Items { get; private set; }
        // The server objects of the level and the rules' properties.
        public Scene Scene { get; private set; }

        /// <summary>
        /// Single-cast fields assigned by the game; each one is invoked only when not null, so
        /// leaving one unset silently drops that notice.
        /// </summary>
        public Action<bool> OnConnectingResult;
        public Action<Item> OnItemCreated;
        public Action<Item> OnItemDestroyed;
        public Action<int, Hashtable> OnGameRulesEvent;
        public Action<string, object> OnGameRulesPropertyChanged;
        // Who hit the avatar (null if unknown) and the part hit (an EChunks value).
        public Action<Item, int> OnPlayerDamage;
        // The killer's and the victim's names.
        public Action<string, string> OnKill;
        public Action<PlayerGameResult> OnPlayerGameResult;
        public Action<int, List<PlayerInfo>> OnGameEndResult;

        /// <summary>
        /// The bool comes straight from the peer; the connection's outcome is reported later,
        /// through OnStatusChanged and OnConnectingResult.
        /// </summary>
        public bool Connect()
        {
            UnityEngine.Debug.Log("Start connecting to battle <" + LastServer + ">");
            return m_peer.Connect(LastServer, m_settings.ApplicationName);
        }

        /// <summary>
        /// No status change, answer or event reaches the listener methods below unless this pump
        /// runs.
        /// </summary>
        public void Update()
        {
            m_peer.Service();
        }

        // Ends the connection on purpose (code says why); that is not reported as a lost connection.
        public void SetDisconnected(StatusCode code)
        {
            // The code only goes to the log; the peer's following Disconnect status is what clears
            // IsConnected and pending operations in OnStatusChanged.
            UnityEngine.Debug.Log("Disconnect from battle. Code:" + code.ToString());
            m_peer.Disconnect();
        }

        /// <summary>
        /// Looks only in the table of the given type, so an id that belongs to another type returns
        /// false.
        /// </summary>
        public bool TryGetItem(EItemType type, int iItemId, out Item item)
        {
            return Items[type].TryGetValue(iItemId, out item);
        }

        /// <summary>
        /// Returns null for unknown ids; every item case in OnEvent relies on this to skip events
        /// for items it does not hold.
        /// </summary>
        internal Item FindItem(int iItemId)
        {
            Item item;
            m_items.TryGetValue(iItemId, out item);
            return item;
        }

        /// <summary>
        /// While disconnected the request is dropped and the callback never runs, so a caller that
        /// waits on it gets nothing.
        /// </summary>
        public void SendOperation<TResponse>(EGameOperationCode code, object request, OperationHandler<TResponse> handler, Action<IOperationHandler, EOpRet> callback)
        {
            if (!IsConnected)
            {
                return;
            }
            // Each call captures its own start tick in the closure, so overlapping operations each
            // time their own round trip.
            long sentTime = Stopwatch.GetTimestamp();
            m_peer.SendOperation((byte)code, request, handler, (answered, ret) =>
            {
                // Ticks are turned into milliseconds by multiplying before dividing so integer
                // math keeps precision: with Frequency 10,000,000 and 350,000 elapsed ticks,
                // 350,000 * 1000 / 10,000,000 = 35 ms.
                PingTime = (int)((Stopwatch.GetTimestamp() - sentTime) * 1000 / Stopwatch.Frequency);
                if (callback != null)
                {
                    callback(answered, ret);
                }
            });
        }

        internal static Vector3 ToVector3(Vec3 v)
        {
            // A missing vector becomes the origin rather than an exception.
            return v == null ? Vector3.zero : new Vector3(v.x, v.y, v.z);
        }

        internal static Vec3 ToVec3(Vector3 v)
        {
            return new Vec3(v.x, v.y, v.z);
        }

        #region IPhotonPeerListener

        /// <summary>
        /// Every debug level goes to the same Log call.
        /// </summary>
        public void DebugReturn(DebugLevel level, string message)
        {
            UnityEngine.Debug.Log(message);
        }

        /// <summary>
        /// Connect sets IsConnected and reports true. Any other status clears the connection; all
        /// of those except Disconnect report false. A failed first connect and a later drop
        /// therefore look the same to OnConnectingResult, while a deliberate SetDisconnected stays
        /// silent.
        /// </summary>
        public void OnStatusChanged(StatusCode statusCode)
        {
            if (statusCode == StatusCode.Connect)
            {
                IsConnected = true;
                UnityEngine.Debug.Log("Connected to battle.");
                if (OnConnectingResult != null)
                {
                    OnConnectingResult(true);
                }
                return;
            }

            // The items stay as they were: the level that shows them goes first, and its views let them go.
            IsConnected = false;
            // Discards operations still waiting for an answer, since none can arrive on this
            // connection.
            m_peer.ClearPending();
            if (statusCode != StatusCode.Disconnect)
            {
                UnityEngine.Debug.Log("Battle connection lost. Code:" + statusCode.ToString());
                if (OnConnectingResult != null)
                {
                    OnConnectingResult(false);
                }
            }
        }

        public void OnOperationResponse(OperationResponse operationResponse)
        {
            // The peer routes each response to the handler it stored when that operation was sent.
            m_peer.DispatchResponse(operationResponse);
        }

        public void OnEvent(EventData eventData)
        {
            Dictionary<byte, object> data = eventData.Parameters;
            // Codes without a case fall through the switch and are ignored.
            switch ((EGameEventCode)eventData.Code)
            {
                case EGameEventCode.ItemCreated:
                    // CreateItem replaces any item that already has this id.
                    CreateItem(OperationCodec.Read<ItemReplicationSnapshot>(data));
                    break;
                case EGameEventCode.ItemDestroyed:
                    DestroyItem(OperationCodec.Read<Sv2Cl_ItemDestroyed>(data).m_itemId);
                    break;
                case EGameEventCode.ItemPropertyChanged:
                {
                    Sv2Cl_ItemProperty ev = OperationCodec.Read<Sv2Cl_ItemProperty>(data);
                    // Events for ids that are absent, either already destroyed or not yet created,
                    // are dropped here; every item case below follows the same pattern.
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyProperty(ev.m_property.m_name, ev.m_property.Value);
                    }
                    break;
                }
                case EGameEventCode.ItemMoved:
                {
                    ItemMoved ev = OperationCodec.Read<ItemMoved>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyMoved(ev);
                    }
                    break;
                }
                case EGameEventCode.ItemLookingTo:
                {
                    Sv2Cl_ItemLookingTo ev = OperationCodec.Read<Sv2Cl_ItemLookingTo>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyLookingTo(ToVector3(ev.m_point));
                    }
                    break;
                }
                case EGameEventCode.ItemStateChanged:
                {
                    Sv2Cl_ItemState ev = OperationCodec.Read<Sv2Cl_ItemState>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyState((EItemStates)ev.m_state);
                    }
                    break;
                }
                case EGameEventCode.ItemTeleported:
                {
                    Sv2Cl_ItemTeleported ev = OperationCodec.Read<Sv2Cl_ItemTeleported>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyTeleported(ToVector3(ev.m_position), ev.m_rotation);
                    }
                    break;
                }
                case EGameEventCode.ItemVisibilityChanged:
                {
                    Sv2Cl_ItemVisibility ev = OperationCodec.Read<Sv2Cl_ItemVisibility>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyVisibility(ev.m_visible);
                    }
                    break;
                }
                case EGameEventCode.ItemJump:
                {
                    Item item = FindItem(OperationCodec.Read<Sv2Cl_ItemJump>(data).m_itemId);
                    if (item != null)
                    {
                        item.ApplyJump();
                    }
                    break;
                }
                case EGameEventCode.ItemShowEmoji:
                {
                    Sv2Cl_ItemEmoji ev = OperationCodec.Read<Sv2Cl_ItemEmoji>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyEmoji(ev.m_emoji);
                    }
                    break;
                }
                case EGameEventCode.ItemSynchPos:
                {
                    ItemSynchPos ev = OperationCodec.Read<ItemSynchPos>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplySynchPos(ev);
                    }
                    break;
                }
                case EGameEventCode.ItemAddInteractor:
                {
                    Sv2Cl_ItemInteractor ev = OperationCodec.Read<Sv2Cl_ItemInteractor>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyAddInteractor(ev.m_interactorId, ev.m_instanceId);
                    }
                    break;
                }
                case EGameEventCode.ItemRemoveInteractor:
                {
                    Sv2Cl_ItemInteractor ev = OperationCodec.Read<Sv2Cl_ItemInteractor>(data);
                    Item item = FindItem(ev.m_itemId);
                    if (item != null)
                    {
                        item.ApplyRemoveInteractor(ev.m_instanceId);
                    }
                    break;
                }
                case EGameEventCode.ItemWeapons:
                {
                    Sv2Cl_ItemWeapons ev = OperationCodec.Read<Sv2Cl_ItemWeapons>(data);
                    // The as cast yields null for items that are not avatars, so weapon events
                    // aimed at a bullet or a scene object are dropped.
                    AvatarItem item = FindItem(ev.m_itemId) as AvatarItem;
                    if (item != null)
                    {
                        item.ApplyWeapons(ev.m_weapons, ev.m_activeWeaponId);
                    }
                    break;
                }
                case EGameEventCode.ItemActiveWeapon:
                {
                    Sv2Cl_ItemActiveWeapon ev = OperationCodec.Read<Sv2Cl_ItemActiveWeapon>(data);
                    AvatarItem item = FindItem(ev.m_itemId) as AvatarItem;
                    if (item != null)
                    {
                        item.ApplyActiveWeapon(ev.m_weaponId);
                    }
                    break;
                }
                case EGameEventCode.WeaponState:
                {
                    Sv2Cl_WeaponState ev = OperationCodec.Read<Sv2Cl_WeaponState>(data);
                    AvatarItem item = FindItem(ev.m_itemId) as AvatarItem;
                    if (item != null)
                    {
                        item.ApplyWeaponState(ev.m_slot, ev.m_state, ev.m_currBullets, ev.m_storageBullets);
                    }
                    break;
                }
                case EGameEventCode.GameRulesEvent:
                {
                    Sv2Cl_GameRulesEvent ev = OperationCodec.Read<Sv2Cl_GameRulesEvent>(data);
                    if (OnGameRulesEvent != null)
                    {
                        // The parameter list is turned into a Hashtable before handlers see it.
                        OnGameRulesEvent(ev.m_eventId, PropertyValue.ToTable(ev.m_params));
                    }
                    break;
                }
                case EGameEventCode.GameRulesProperty:
                {
                    // The scene's rules object is updated before listeners are notified, so a
                    // handler that reads the rules from Scene already sees the new value.
                    PropertyValue ev = OperationCodec.Read<PropertyValue>(data);
                    ((SceneObjectWrapper)Scene.RulesImpl).SetProperty(ev.m_name, ev.Value);
                    if (OnGameRulesPropertyChanged != null)
                    {
                        OnGameRulesPropertyChanged(ev.m_name, ev.Value);
                    }
                    break;
                }
                case EGameEventCode.PlayerDamage:
                {
                    Sv2Cl_PlayerDamage ev = OperationCodec.Read<Sv2Cl_PlayerDamage>(data);
                    if (OnPlayerDamage != null)
                    {
                        OnPlayerDamage(FindItem(ev.m_casterId), ev.m_chunk);
                    }
                    break;
                }
                case EGameEventCode.Kill:
                {
                    Sv2Cl_Kill ev = OperationCodec.Read<Sv2Cl_Kill>(data);
                    if (OnKill != null)
                    {
                        OnKill(ev.m_killer, ev.m_target);
                    }
                    break;
                }
                case EGameEventCode.PlayerGameResult:
                {
                    PlayerGameResult ev = OperationCodec.Read<PlayerGameResult>(data);
                    if (OnPlayerGameResult != null)
                    {
                        OnPlayerGameResult(ev);
                    }
                    break;
                }
                case EGameEventCode.GameEndResult:
                {
                    Sv2Cl_GameEndResult ev = OperationCodec.Read<Sv2Cl_GameEndResult>(data);
                    // Handlers always get a list, empty when the event carries no players.
                    List<PlayerInfo> arInfo = new List<PlayerInfo>();
                    if (ev.m_players != null)
                    {
                        foreach (PlayerScore score in ev.m_players)
                        {
                            arInfo.Add(new PlayerInfo(score));
                        }
                    }
                    if (OnGameEndResult != null)
                    {
                        OnGameEndResult(ev.m_winTeam, arInfo);
                    }
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Player snapshots become MyItem when m_isMine is set and ForeignItem otherwise; Bullet
        /// and Weapon get their own classes and every other type gets a plain Item.
        /// </summary>
        void CreateItem(ItemReplicationSnapshot snapshot)
        {
            // Destroying the old item first runs its ApplyDestroy and OnItemDestroyed, so a view
            // attached to it can let go before the new one arrives.
            if (m_items.ContainsKey(snapshot.m_itemId))
            {
                DestroyItem(snapshot.m_itemId);
            }

            Item item;
            switch (snapshot.m_type)
            {
                case EItemType.Player:
                    item = snapshot.m_isMine ? (Item)new MyItem(this, snapshot) : new ForeignItem(this, snapshot);
                    break;
                case EItemType.Bullet:
                    item = new Bullet(this, snapshot);
                    break;
                case EItemType.Weapon:
                    item = new MMO.Client.Unity.Items.Weapon(this, snapshot);
                    break;
                default:
                    item = new Item(this, snapshot);
                    break;
            }

            // Registered in both indexes before any callback, so OnItemCreated handlers can
            // already find it through FindItem or TryGetItem.
            m_items[item.Id] = item;
            Items[item.Type][item.Id] = item;
            if (item is MyItem)
            {
                // A second MyItem replaces the first as Avatar.
                Avatar = (MyItem)item;
            }
            if (item.Type == EItemType.SceneObject)
            {
                // Only scene objects join the Scene, and only after registration.
                Scene.Attach(item);
            }

            // The game attaches the item's view here; the view then learns all the properties.
            if (OnItemCreated != null)
            {
                OnItemCreated(item);
            }
            // Runs after the view is attached, so the view is in place to receive the properties.
            item.ApplySetProperty();
        }

        /// <summary>
        /// An unknown id is a no-op. The item leaves both indexes, and Avatar is cleared, before
        /// ApplyDestroy and OnItemDestroyed run, so handlers already see it gone.
        /// </summary>
        void DestroyItem(int iItemId)
        {
            Item item = FindItem(iItemId);
            if (item == null)
            {
                return;
            }
            m_items.Remove(iItemId);
            Items[item.Type].Remove(iItemId);
            if (item == Avatar)
            {
                Avatar = null;
            }
            item.ApplyDestroy();
            if (OnItemDestroyed != null)
            {
                OnItemDestroyed(item);
            }
        }
    }
}
