using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Tests
{
    // Plays the game as the host does: the host's level table, frames at the fixed step, and the remote settings
    // and data folder of this test run.
    static class Play
    {
        /// <summary>
        /// A new folder for every test run, so data and settings left by another run are never
        /// read.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        static readonly string s_settings = Path.Combine(Folder, "RemoteSettings.json");

        /// <summary>
        /// A static constructor runs once, before any member of Play is first used, so the folder,
        /// the variables and the level builder are in place before any test reaches a frame.
        /// </summary>
        static Play()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Folder);
            Environment.SetEnvironmentVariable("GAME_REMOTE_SETTINGS", s_settings);
            EngineLoop.LevelBuilder = Levels.Build;
        }

        // The device's kept choices, as a new install has them.
        public static void Device()
        {
            Core.LocalStorage.Instance.m_selectedMech = Core.LocalStorage.DEF_VEHICLE;
            // -1 is no hat; Buy skips ids below zero.
            Core.LocalStorage.Instance.m_hatId = -1;
        }

        public static void Settings(string json)
        {
            File.WriteAllText(s_settings, json);
            // Each call gets a later write time than the one before, even for writes in quick
            // succession. TickCount64 counts milliseconds but is added here as 100 ns ticks, so
            // 5,000,000 ms adds half a second.
            File.SetLastWriteTimeUtc(s_settings, DateTime.UtcNow.AddTicks(Environment.TickCount64));
        }

        // Runs frames, keeping pace with real time as the host does, until the condition holds or the time is up.
        public static bool Until(Func<bool> condition, float seconds = 10f)
        {
            // The loop runs at most seconds / FrameTime frames; at a step of 0.02 s, the default
            // 10 s is 500 frames.
            for (float t = 0f; t < seconds; t += EngineLoop.FrameTime)
            {
                if (condition()) return true;
                EngineLoop.Frame();
                // The sleep lets the server's replies arrive in real time between frames. The cast
                // truncates, so a step of 0.0166 s sleeps 16 ms.
                Thread.Sleep((int)(EngineLoop.FrameTime * 1000));
            }
            // One last check after the final frame, so a condition met by that frame still counts.
            return condition();
        }

        // Logs in against the server and lands in the hangar.
        public static UI.SelectCharacterScreen Hangar(GameServer.Reception server, string extraSettings = "")
        {
            // extraSettings is pasted into the object as it stands, so it must begin with a comma.
            Settings("{ \"Protocol_1\": true, \"Server_v1.0\": \"127.0.0.1:" + server.Port + "\"" + extraSettings + " }");
            // The former test's client is dropped before the start level loads.
            Reseption.RcClient.Instance = null;
            Load("Start");
            // The message is built after Until returns, so it shows the level, connect state and
            // root objects at the end of the wait.
            Xunit.Assert.True(Until(() => Application.loadedLevelName == "MechAngar" && UnityEngine.Object.FindObjectOfType<UI.SelectCharacterScreen>() != null), "DIAG " + Application.loadedLevelName + " " + Reseption.RcClient.Instance.ConnectState + " " + string.Join(",", UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null).Select(g => g.name)));
            Frames(2);
            return UnityEngine.Object.FindObjectOfType<UI.SelectCharacterScreen>();
        }

        // Loads the level, as the frame that follows the call does; a login that a former test left on its way may load
        // the hangar in that same frame, so the load is asked again until it holds.
        public static void Load(string level)
        {
            // The first pass always runs. Up to two more run only while another level is loaded.
            for (int i = 0; i < 3 && (i == 0 || Application.loadedLevelName != level); i++)
            {
                EngineLoop.LoadLevel(level);
                EngineLoop.Frame();
            }
        }

        // Matched from the hangar into a battle of that level, the loadout's weapon slots set by the call before the start
        // and bought, until the local player stands in the level.
        public static LevelObjects.Player Battle(GameServer.Reception server, string level, Action<int[]> slots = null)
        {
            // Maps and game servers are set before the login, which reads them.
            server.Maps = new[] { level };
            server.SetGameServers("EU");
            Hangar(server);
            // The callback gets the kept slot array itself and edits it in place, before Buy reads
            // it.
            slots?.Invoke(Core.LocalStorage.Instance.m_mechSlots);
            Buy(server);
            Click("SelectCharacterScreen/m_startBtn");
            Xunit.Assert.True(Until(() => Application.loadedLevelName == level && Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.LocalPlayer != null));
            return Core.Game.Instance.Rules.LocalPlayer;
        }

        // The player buys the loadout's weapons and hat that its account lacks, with a reward that pays for them, as the
        // arsenal and the garage do.
        public static void Buy(GameServer.Reception server)
        {
            MMO.Client.Unity.Reseption.Rc rc = Reseption.RcClient.Instance.Rc;
            int[] weapons = Core.LocalStorage.Instance.m_mechSlots.Where(id => id >= 0 && !rc.IsHaveWeapon(id)).ToArray();
            int[] hats = new[] { Core.LocalStorage.Instance.m_hatId }.Where(id => id >= 0 && !rc.IsHaveCustomItem(id)).ToArray();
            // With nothing to buy, no reward is given.
            if (weapons.Length + hats.Length == 0) return;
            // Gold is read before the reward so the later wait can see it rise.
            int golds = rc.Golds;
            server.GiveReward(rc.AccountId, 1000, 10000, 0);
            Xunit.Assert.True(Until(() => rc.Rewards.Count == 2));
            UnityEngine.Object.FindObjectOfType<UI.RewardEndGameDlg>().OnPressGetReward();
            Xunit.Assert.True(Until(() => rc.Golds > golds));
            // All purchases are sent at once; the wait below covers every one.
            foreach (int id in weapons) MMO.Client.Unity.Operations.Cl2Rc_TryBuyWeapon.SendRequest(rc, id, null);
            foreach (int id in hats) MMO.Client.Unity.Operations.Cl2Rc_TryBuyCustomItem.SendRequest(rc, id, null);
            Xunit.Assert.True(Until(() => weapons.All(rc.IsHaveWeapon) && hats.All(rc.IsHaveCustomItem)));
        }

        // Presses the button at that object path, as the host's click does.
        public static void Click(string path)
        {
            // GameObject.Find only sees active objects; a path with no match throws a null
            // reference here.
            Click(GameObject.Find(path).transform);
        }

        // Presses the button on that object, as a click on it does.
        public static void Click(Component on)
        {
            // The listeners are invoked directly, so the button's interactable flag is not
            // checked.
            on.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.Frame();
        }

        // The pointer, as the host's key command sets it.
        public static void Pointer(Vector3 at, bool down)
        {
            Input.Set("mouseX", at.x);
            Input.Set("mouseY", at.y);
            Input.Set("Mouse0", down ? 1f : 0f);
        }
    }
}

namespace Tests
{
    // A test against its own reception server stand-in, on a free loopback port.
    public abstract class ServerTest : System.IDisposable
    {
        /// <summary>
        /// Port 0 asks for a free port; tests read the chosen one from m_server.Port.
        /// </summary>
        protected readonly GameServer.Reception m_server = new GameServer.Reception(0);

        protected ServerTest()
        {
            // Kept choices are reset before the server starts, so every test starts as a new
            // install.
            Play.Device();
            m_server.Start();
        }

        public void Dispose()
        {
            // The client is cleared after the server stops, so the next test logs in again from
            // scratch.
            m_server.Stop();
            Reseption.RcClient.Instance.Disconnect();
            Reseption.RcClient.Instance = null;
        }
    }
}

namespace Tests
{
    // Another player's connection in a test: a plain Photon client that sends operations and keeps the events.
    public class PhotonClient : ExitGames.Client.Photon.IPhotonPeerListener
    {
        readonly ExitGames.Client.Photon.PhotonPeer m_peer;
        /// <summary>
        /// One response is kept per operation code; a newer one replaces the older.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<byte, ExitGames.Client.Photon.OperationResponse> m_responses = new System.Collections.Generic.Dictionary<byte, ExitGames.Client.Photon.OperationResponse>();
        readonly System.Collections.Generic.List<ExitGames.Client.Photon.EventData> m_events = new System.Collections.Generic.List<ExitGames.Client.Photon.EventData>();
        bool m_connected;

        public PhotonClient(string address)
        {
            m_peer = new ExitGames.Client.Photon.PhotonPeer(this, ExitGames.Client.Photon.ConnectionProtocol.Tcp);
            m_peer.Connect(address, "MMO");
            // The constructor fails the test unless the peer reports Connect in time.
            Xunit.Assert.True(Until(() => m_connected));
        }

        // Runs the game's frames while this client takes what has arrived.
        public bool Until(System.Func<bool> condition)
        {
            // Service runs the listener callbacks on this thread, so responses and events only
            // land while this is polled.
            return Play.Until(() => { m_peer.Service(); return condition(); });
        }

        protected ExitGames.Client.Photon.OperationResponse Request(byte code, object request)
        {
            // A stale response of the same code is dropped, so the wait sees only the reply to
            // this request.
            m_responses.Remove(code);
            m_peer.OpCustom(code, MMO.Common.OperationCodec.Write(request), true);
            Xunit.Assert.True(Until(() => m_responses.ContainsKey(code)));
            // Two requests of one code in flight at once would share this slot.
            return m_responses[code];
        }

        // Waits for an event of that code that matches.
        protected T Event<T>(byte code, System.Func<T, bool> match)
        {
            T found = default(T);
            Xunit.Assert.True(Until(() =>
            {
                // Events are never cleared. Every check decodes them all again and takes the
                // newest match, which may have arrived before the call.
                found = m_events.Where(e => e.Code == code).Select(e => MMO.Common.OperationCodec.Read<T>(e.Parameters)).LastOrDefault(match);
                return found != null;
            }));
            return found;
        }

        public void Disconnect()
        {
            m_peer.Disconnect();
        }

        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
        public void OnOperationResponse(ExitGames.Client.Photon.OperationResponse operationResponse) { m_responses[operationResponse.OperationCode] = operationResponse; }
        /// <summary>
        /// Any status other than Connect, disconnect included, marks the client as not connected.
        /// </summary>
        public void OnStatusChanged(ExitGames.Client.Photon.StatusCode statusCode) { m_connected = statusCode == ExitGames.Client.Photon.StatusCode.Connect; }
        public void OnEvent(ExitGames.Client.Photon.EventData eventData) { m_events.Add(eventData); }
    }
}
