/*
 * Game is a singleton, made on the first read of Instance, that owns the battle connection and
 * turns the server's items into level views. Init subscribes to NetGame's events and connects, and
 * CloseNetGame undoes that and clears the queues. Items created while Rules is null wait in a
 * pending list until the Rules setter spawns them. Entering the world needs both the level loaded
 * and the connection up, in either order, and TryEnterToWorld sends the request once both hold.
 * Callers waiting for the local avatar are queued until a MyItem arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.World.Rules;
using MMO.Common.NetData;
using Utils;

namespace Core
{
    // The game: the battle connection (NetGame), the level's rules, the views of the battle items, and what screens
    // share (texts, levels, the gift).
    public class Game
    {
        /// <summary>
        /// Xp2LevelId divides by this: xp 0 to 999 is level 1, and 2500 is level 3.
        /// </summary>
        const int XP_PER_LEVEL = 1000;

        // The factory's named objects that show players.
        const string PLAYER_OBJECT = "Player";
        const string FOREIGN_PLAYER_OBJECT = "ForeignPlayer";
        /// <summary>
        /// A bare local player's body goes on this layer, which the player's own weapons mask
        /// leaves out.
        /// </summary>
        public const int LOCAL_PLAYER_LAYER = 11;
        public const int BODY_HIT_LAYER = 18;
        /// <summary>
        /// Prefix of the level-name text keys, so level 3 looks up "level_3".
        /// </summary>
        const string LEVEL_NAME_KEY = "level_";

        static Game s_instance;

        global::Rules.GameRules m_rules;
        LevelObjects.DestructibleEnvPoolObj m_destructibleEnvPool;
        /// <summary>
        /// Set when the level finishes loading, and cleared once the enter request is sent or the
        /// connection closes, so each load sends at most one request.
        /// </summary>
        bool m_bEnterToWorld;
        /// <summary>
        /// Items created while m_rules was null. The Rules setter spawns them, and an item
        /// destroyed first is removed from here.
        /// </summary>
        List<Item> m_arPendingViews = new List<Item>();
        /// <summary>
        /// Callbacks waiting for the local MyItem. Each runs once and is then dropped, and
        /// CloseNetGame discards them without calling them.
        /// </summary>
        List<Action<Item>> m_arWaitPlayer = new List<Action<Item>>();
        /// <summary>
        /// Key to text in m_textsLanguage, rebuilt when the current language differs.
        /// </summary>
        Dictionary<string, string> m_texts;
        int m_gift;
        UI.ELanguage m_textsLanguage;

        public static Game Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Game();
                }
                return s_instance;
            }
        }

        public GameSettings Settings { get; private set; }
        public NetGame NetGame { get; private set; }

        // The rules of the level: the level sets them when it starts and clears them when it ends.
        public global::Rules.GameRules Rules
        {
            get { return m_rules; }
            set
            {
                // Assigning rules spawns the pending views at once. Assigning null leaves them
                // queued, because SpawnPendingViews returns early.
                m_rules = value;
                SpawnPendingViews();
            }
        }

        // The golds balance after the gift that the gift box shows; while no gift waits, the golds themselves.
        public int Gift
        {
            // A gift of 0 means none waits, so with m_gift 0 and 150 golds the getter returns 150.
            get { return m_gift != 0 ? m_gift : Reseption.RcClient.Instance.Rc.Golds; }
            set { m_gift = value; }
        }

        public Vector3 LocalPlayerPos
        {
            get
            {
                if (m_rules == null || m_rules.LocalPlayer == null)
                {
                    return Vector3.zero;
                }
                return m_rules.LocalPlayer.transform.position;
            }
        }

        // Switches off the props far from the local player; made for the level on first use.
        public LevelObjects.DestructibleEnvPoolObj DestructibleEnvPool
        {
            get
            {
                // A pool destroyed with its level compares equal to null through Unity's operator,
                // so the next read makes a new one.
                if (m_destructibleEnvPool == null)
                {
                    m_destructibleEnvPool = new GameObject("DestructibleEnvPool").AddComponent<LevelObjects.DestructibleEnvPoolObj>();
                }
                return m_destructibleEnvPool;
            }
        }

        // True once the level's pool is gone (or before it is made).
        public bool DestructibleEnvPoolObjReleased
        {
            get { return m_destructibleEnvPool == null; }
        }

        public Action<int> OnChangeControlsMode;

        public Action<bool> OnConnectingResult;
        public Action<Item> OnConnectPlayer;
        public Action OnLocalPlayerDeath;
        public Action<int, Hashtable> OnGameRulesEvent;
        public Action<string, object> onGameRulesPropertyChanged;
        // The killer's and the victim's names.
        public Action<string, string> GameRules_OnKill;
        public Action<PlayerGameResult> onPlayerGameResult;
        public Action<int, List<PlayerInfo>> OnGameEndResult;

        // Opens the battle connection to settings.ServerAddress.
        public void Init(GameSettings settings)
        {
            // The previous connection is closed first, so its handlers come off and the queues
            // empty before the new NetGame subscribes.
            CloseNetGame();
            Settings = settings;
            NetGame = new NetGame(settings);
            NetGame.OnConnectingResult += NetGame_OnConnectingResult;
            NetGame.OnItemCreated += NetGame_OnItemCreated;
            NetGame.OnItemDestroyed += NetGame_OnItemDestroyed;
            NetGame.OnGameRulesEvent += NetGame_OnGameRulesEvent;
            NetGame.OnGameRulesPropertyChanged += NetGame_OnGameRulesPropertyChanged;
            NetGame.OnPlayerDamage += NetGame_OnPlayerDamage;
            NetGame.OnKill += NetGame_OnKill;
            NetGame.OnPlayerGameResult += NetGame_OnPlayerGameResult;
            NetGame.OnGameEndResult += NetGame_OnGameEndResult;
            // Connecting starts only after every handler is attached.
            NetGame.Connect();
        }

        // Leaves the battle.
        public void EndGame()
        {
            CloseNetGame();
        }

        // The level is loaded: enter the battle as soon as the connection is up.
        public void OnLoadingWorldComplite()
        {
            m_bEnterToWorld = true;
            // If the connection is already up, the request goes now; otherwise
            // NetGame_OnConnectingResult sends it when the connection succeeds.
            TryEnterToWorld();
        }

        public void OnDeathLocalPlayer()
        {
            if (OnLocalPlayerDeath != null)
            {
                OnLocalPlayerDeath();
            }
        }

        // Calls back with the avatar once it is in the world.
        public void WaitPlayerConnected(Action<Item> onConnected)
        {
            // When the avatar is already known, the callback runs synchronously here; otherwise it
            // runs when a MyItem is created.
            if (NetGame != null && NetGame.Avatar != null)
            {
                onConnected(NetGame.Avatar);
            }
            else
            {
                m_arWaitPlayer.Add(onConnected);
            }
        }

        public bool IsAppleReviw()
        {
            // The key carries Application.version, so each app version reads its own flag, false
            // when it is unset.
            return RemoteSettings.GetBool("AppleReviewMode_v" + Application.version, false);
        }

        // The text of the string in the current language when the text table has it as a key; else the string itself.
        public string LocalizeString(string str)
        {
            string text;
            return TryGetText(str, out text) ? text : str;
        }

        // A level every XP_PER_LEVEL xp, from 1.
        public static int Xp2LevelId(int xp)
        {
            // Integer division: xp 2500 gives 2 + 1 = 3.
            return xp / XP_PER_LEVEL + 1;
        }

        public static string Xp2LevelName(int xp)
        {
            int iLevel = Xp2LevelId(xp);
            string text;
            // Without a text for the key, the level's number itself is shown.
            return Instance.TryGetText(LEVEL_NAME_KEY + iLevel, out text) ? text : iLevel.ToString();
        }

        // Seconds as [h:]m:ss, or h:mm:ss with hours.
        public static string Time2Str(int iTime)
        {
            // For 3725 s: hh = 1, mi = 125 / 60 = 2, ss = 5, giving "1:02:05". For 125 s it gives
            // "2:05", with the minutes unpadded.
            int hh = iTime / 3600;
            int mi = iTime % 3600 / 60;
            int ss = iTime % 60;
            if (hh > 0)
            {
                return string.Format("{0}:{1:00}:{2:00}", hh, mi, ss);
            }
            return string.Format("{0}:{1:00}", mi, ss);
        }

        bool TryGetText(string key, out string text)
        {
            text = null;
            // Guards the dictionary lookup below, which throws on a null key.
            if (key == null)
            {
                return false;
            }
            UI.ELanguage language = UI.LocalizedText.Language;
            // The table is rebuilt on first use or after a language change. RU and PL pick their
            // own columns, and any other language takes English; a repeated key keeps the last
            // record's text.
            if (m_texts == null || m_textsLanguage != language)
            {
                m_texts = new Dictionary<string, string>();
                m_textsLanguage = language;
                foreach (var record in StaticDb.Instance.text)
                {
                    var t = record.Value;
                    m_texts[t.key.Value] = language == UI.ELanguage.RU ? t.ru.Value : language == UI.ELanguage.PL ? t.pl.Value : t.en.Value;
                }
            }
            return m_texts.TryGetValue(key, out text);
        }

        void CloseNetGame()
        {
            if (NetGame != null)
            {
                NetGame.OnConnectingResult -= NetGame_OnConnectingResult;
                NetGame.OnItemCreated -= NetGame_OnItemCreated;
                NetGame.OnItemDestroyed -= NetGame_OnItemDestroyed;
                NetGame.OnGameRulesEvent -= NetGame_OnGameRulesEvent;
                NetGame.OnGameRulesPropertyChanged -= NetGame_OnGameRulesPropertyChanged;
                NetGame.OnPlayerDamage -= NetGame_OnPlayerDamage;
                NetGame.OnKill -= NetGame_OnKill;
                NetGame.OnPlayerGameResult -= NetGame_OnPlayerGameResult;
                NetGame.OnGameEndResult -= NetGame_OnGameEndResult;
                // The disconnect comes after every handler is removed, so this Game's handlers
                // receive nothing from it.
                NetGame.SetDisconnected(StatusCode.Disconnect);
            }
            // NetGame itself stays assigned; only the entry flag and the queues reset.
            m_bEnterToWorld = false;
            m_arPendingViews.Clear();
            m_arWaitPlayer.Clear();
        }

        void TryEnterToWorld()
        {
            // All three must hold: the level loaded, a connection object, and that connection up.
            if (!m_bEnterToWorld || NetGame == null || !NetGame.IsConnected)
            {
                return;
            }
            // The flag is cleared before sending, so a later reconnect does not resend unless the
            // level reports loading again.
            m_bEnterToWorld = false;
            LocalStorage storage = LocalStorage.Instance;
            // The request carries the stored access token, selected mech, hat, parachute, colours
            // and mech slots.
            Cl2Sv_EnterToWorld.SendRequest(NetGame, storage.m_accessToken, storage.m_selectedMech, storage.m_hatId, storage.m_parachuteId,
                storage.m_primaryColor, storage.m_secondaryColor, storage.m_mechSlots, null);
        }

        #region NetGame events

        void NetGame_OnConnectingResult(bool bConnected)
        {
            // Entry is tried only on success, while listeners hear both outcomes.
            if (bConnected)
            {
                TryEnterToWorld();
            }
            if (OnConnectingResult != null)
            {
                OnConnectingResult(bConnected);
            }
        }

        void NetGame_OnItemCreated(Item item)
        {
            // The view is spawned now if the level's rules exist; otherwise the item waits for the
            // Rules setter.
            if (m_rules != null)
            {
                SpawnView(item);
            }
            else
            {
                m_arPendingViews.Add(item);
            }

            if (item is AvatarItem && OnConnectPlayer != null)
            {
                OnConnectPlayer(item);
            }

            if (item is MyItem)
            {
                // The list is swapped before the loop, so a callback that queues another callback
                // adds it to the new list instead of changing the one being iterated.
                List<Action<Item>> arWaiting = m_arWaitPlayer;
                m_arWaitPlayer = new List<Action<Item>>();
                foreach (Action<Item> onConnected in arWaiting)
                {
                    onConnected(item);
                }
            }
        }

        void NetGame_OnItemDestroyed(Item item)
        {
            // An item destroyed before the rules arrived leaves the pending list. RemoveView then
            // returns early, since no UserData was set.
            m_arPendingViews.Remove(item);
            RemoveView(item);
        }

        void NetGame_OnGameRulesEvent(int iEventId, Hashtable param)
        {
            // Outside listeners hear the event before the level's rules do.
            if (OnGameRulesEvent != null)
            {
                OnGameRulesEvent(iEventId, param);
            }
            if (m_rules != null)
            {
                m_rules.OnGameRulerEvent(iEventId, param);
            }
        }

        void NetGame_OnGameRulesPropertyChanged(string strName, object value)
        {
            if (onGameRulesPropertyChanged != null)
            {
                onGameRulesPropertyChanged(strName, value);
            }
        }

        void NetGame_OnPlayerDamage(Item caster, int iChunk)
        {
            if (m_rules != null)
            {
                // The server's chunk number is cast to EChunks for the rules.
                m_rules.OnPlayerDamageInfo(caster, (MMO.DbProxy.StaticData.EChunks)iChunk);
            }
        }

        void NetGame_OnKill(string strKiller, string strTarget)
        {
            if (GameRules_OnKill != null)
            {
                GameRules_OnKill(strKiller, strTarget);
            }
        }

        void NetGame_OnPlayerGameResult(PlayerGameResult result)
        {
            if (onPlayerGameResult != null)
            {
                onPlayerGameResult(result);
            }
        }

        void NetGame_OnGameEndResult(int iWinTeam, List<PlayerInfo> arInfo)
        {
            if (OnGameEndResult != null)
            {
                OnGameEndResult(iWinTeam, arInfo);
            }
        }

        #endregion

        #region Views

        // Views of items made before the level's rules were there: they learn the properties once attached.
        void SpawnPendingViews()
        {
            if (m_rules == null)
            {
                return;
            }
            // The list is swapped so the loop iterates a list nothing else adds to.
            List<Item> arPending = m_arPendingViews;
            m_arPendingViews = new List<Item>();
            foreach (Item item in arPending)
            {
                SpawnView(item);
                item.ApplySetProperty();
            }
        }

        void SpawnView(Item item)
        {
            Vector3 vPos = item.Position;
            // item.Rotation is a yaw in radians: for example, π/2 becomes 90° about Y.
            Quaternion qRot = Quaternion.Euler(0, item.Rotation * Mathf.Rad2Deg, 0);
            Transform view = null;

            if (item is MyItem)
            {
                view = InstancePlayer<LevelObjects.Player>(PLAYER_OBJECT, vPos, qRot);
            }
            else if (item is ForeignItem)
            {
                view = InstancePlayer<LevelObjects.ForeignPlayer>(FOREIGN_PLAYER_OBJECT, vPos, qRot);
            }
            else if (item is Bullet)
            {
                // Bullet views come from the factory by their database id, and the Bullet
                // component is added when that object lacks it.
                view = LevelObjects.Factory.Instance.InstanceBullet((item as Bullet).BulletDbId, vPos, qRot);
                if (view.GetComponent<LevelObjects.Bullet>() == null)
                {
                    view.gameObject.AddComponent<LevelObjects.Bullet>();
                }
            }
            else if (item is MMO.Client.Unity.Items.Weapon)
            {
                view = UnityEngine.Object.Instantiate(LevelObjects.Factory.Instance.m_weaponInLevelView, vPos, qRot).transform;
            }

            // Items of any other kind get no view and keep no UserData.
            if (view == null)
            {
                return;
            }
            // RemoveView later reads the view back from this UserData.
            ItemUserData data = new ItemUserData();
            data.m_unityObject = view;
            item.UserData = data;
            view.GetComponent<LevelObjects.ItemView>().AttachTo(item);
        }

        // The factory's object of that name, or a bare one, with the view and the body a player needs.
        Transform InstancePlayer<T>(string strName, Vector3 vPos, Quaternion qRot) where T : LevelObjects.ItemView
        {
            Transform view;
            LevelObjects.Factory factory = LevelObjects.Factory.Instance;
            // A factory object listed under this name is used; otherwise a bare body is built.
            if (factory.m_arObjects != null && Array.Exists(factory.m_arObjects, info => info.m_strName == strName))
            {
                view = factory.InstanceObject(strName, vPos, qRot);
            }
            else
            {
                // A bare body: the local player's on the layer that its own rays pass, another's on the body hit layer.
                view = new GameObject(strName).transform;
                view.gameObject.layer = typeof(T) == typeof(LevelObjects.Player) ? LOCAL_PLAYER_LAYER : BODY_HIT_LAYER;
                // The local player's tag, which the props that it breaks look for.
                if (typeof(T) == typeof(LevelObjects.Player))
                {
                    view.gameObject.tag = "Player";
                }
                view.position = vPos;
                view.rotation = qRot;
                // m_rules is set here, since SpawnView only runs once rules exist.
                view.parent = m_rules.transform;
            }

            // Components are added only when missing, so a factory object's own ones stay as they
            // are.
            if (view.GetComponent<CharacterController>() == null)
            {
                view.gameObject.AddComponent<CharacterController>();
            }
            if (view.GetComponent<Rigidbody>() == null)
            {
                view.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            }
            // Setup runs only when T is newly added; a factory object that already has T keeps its
            // settings.
            if (view.GetComponent<T>() == null)
            {
                T body = view.gameObject.AddComponent<T>();
                LevelObjects.Player player = body as LevelObjects.Player;
                LevelObjects.ForeignPlayer foreign = body as LevelObjects.ForeignPlayer;
                if (player != null)
                {
                    // Its aim and shots pass its own body, hidden bodies, the ignored layer and the air zone.
                    player.m_weaponsRayMode = ~((1 << LOCAL_PLAYER_LAYER) | (1 << 9) | (1 << 2) | (1 << 20));
                    // Its own sounds, which go with it, not with the body that the level's first ones were made for.
                    player.m_moveSounds = Sound(view, "MoveSounds");
                    player.m_painSounds = Sound(view, "PainSounds");
                    player.m_jumpSounds = Sound(view, "JumpSounds");
                    player.m_reloadSounds = Sound(view, "ReloadSounds");
                }
                else if (foreign != null)
                {
                    foreign.m_moveSounds = Sound(view, "MoveSounds");
                    // Its label's emoji cloud starts hidden, as the label's prefab has it, until an emoji shows.
                    foreign.m_lablePref.m_emojiCloud.gameObject.SetActive(false);
                }
            }
            return view;
        }

        static SoundLooper Sound(Transform view, string strName)
        {
            // Setting the parent without keeping world position leaves the child at the view's
            // origin.
            GameObject sound = new GameObject(strName);
            sound.transform.SetParent(view, false);
            return sound.AddComponent<SoundLooper>();
        }

        void RemoveView(Item item)
        {
            ItemUserData data = item.UserData as ItemUserData;
            // UserData is cleared first, so a second removal of the same item returns early.
            item.UserData = null;
            if (data == null || data.m_unityObject == null)
            {
                return;
            }

            float fDelay = 0;
            LevelObjects.ItemView view = data.m_unityObject.GetComponent<LevelObjects.ItemView>();
            if (view != null)
            {
                // The view's own destroy delay is read before the view is detached from its item.
                fDelay = view.DestroyDelay;
                view.AttachTo(null);
            }

            ObjectInPool pooled = data.m_unityObject.GetComponent<ObjectInPool>();
            if (pooled != null)
            {
                // Pooled views go back to the pool after the delay instead of being destroyed.
                pooled.SetNoUse(fDelay);
            }
            else
            {
                // A view without its item stops at once: its own Update would read the item before the frame's end.
                data.m_unityObject.gameObject.SetActive(fDelay > 0);
                EntryPoint.AppEntry.DestroyGameObject(data.m_unityObject.gameObject, fDelay);
            }
        }

        #endregion
    }
}
