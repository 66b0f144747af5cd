/*
 * Drives the start scene against a test server. Each test writes settings JSON, clears the client
 * instance and loads the Start level, then polls with Play.Until for the scene, connection state
 * or level name it expects. The tests cover keeping the access token across a reconnect, review
 * mode, going back to Start when the server stops, both version-error paths and the screen's
 * buttons. m_server comes from ServerTest. One test starts its own Reception with another protocol
 * id and stops it in a finally block.
 */
using System;
using System.Linq;
using System.IO;
using Core;
using GameServer;
using MMO.Client.Unity.Reseption;
using Reseption;
using UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartScreenTests : ServerTest
    {
        /// <summary>
        /// The settings string is built by plain concatenation. So server must hold no quote, and
        /// extra must be empty or start with a comma. For example, extra ", \"UpdateLink\": ..."
        /// adds that key after Message2 inside the same braces.
        /// </summary>
        void Start(string server, string extra = "")
        {
            Play.Settings("{ \"Protocol_1\": true, \"Server_v1.0\": \"" + server + "\", \"Message2\": \"Server works!\"" + extra + " }");
            // Cleared before every load; the tests read RcClient.Instance only after Play.Load.
            RcClient.Instance = null;
            Play.Load("Start");
        }

        [Fact]
        public void LoginLoadsTheHangarWithTheKeptToken()
        {
            Start("127.0.0.1:" + m_server.Port);
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<StartScreen>() != null));
            StartScreen screen = UnityEngine.Object.FindObjectOfType<StartScreen>();
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar"));
            Assert.Equal("Server works!", screen.m_serverWorksText.text);
            string token = LocalStorage.Instance.m_accessToken;
            int accountId = RcClient.Instance.Rc.AccountId;
            Assert.False(string.IsNullOrEmpty(token));
            // The token has to be written to PlayerPrefs.json under Play.Folder, which is what the
            // second round below relies on.
            Assert.Contains(token, File.ReadAllText(Path.Combine(Play.Folder, "PlayerPrefs.json")));

            // Second round: after a disconnect, a fresh Start must reach the hangar in the Managed
            // state with the same account id and the same token.
            RcClient.Instance.Disconnect();
            Start("127.0.0.1:" + m_server.Port);
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar" && RcClient.Instance.ConnectState == ERcConnectState.Managed));
            // Polled on its own, because the Managed state and the level can come before AccountId
            // turns nonzero.
            Assert.True(Play.Until(() => RcClient.Instance.Rc.AccountId != 0));
            Assert.Equal(accountId, RcClient.Instance.Rc.AccountId);
            Assert.Equal(token, LocalStorage.Instance.m_accessToken);
        }

        [Fact]
        public void ReviewModeLogsInAgainstTheServerOnThisDevice()
        {
            Start("game01.example:" + m_server.Port, ", \"AppleReviewMode_v1.0\": true");
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar"));
            Assert.NotEqual(0, RcClient.Instance.Rc.AccountId);
        }

        [Fact]
        public void LostConnectionGoesBackToStartAndConnectsAgain()
        {
            Start("127.0.0.1:" + m_server.Port);
            Assert.True(Play.Until(() => Application.loadedLevelName == "MechAngar"));
            m_server.Stop();
            Assert.True(Play.Until(() => Application.loadedLevelName == "Start" && UnityEngine.Object.FindObjectOfType<StartScreen>() != null));
            Assert.True(Play.Until(() => RcClient.Instance.ConnectState == ERcConnectState.Connecting));
        }

        [Fact]
        public void ProtocolSwitchedOffShowsTheVersionDialog()
        {
            Play.Settings("{ \"Protocol_1\": false }");
            RcClient.Instance = null;
            Play.Load("Start");
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<StartScreen>() != null));
            Play.Frames(3);
            Assert.True(UnityEngine.Object.FindObjectOfType<StartScreen>().m_versionErrorDlg.gameObject.activeSelf);
            Assert.Equal(ERcConnectState.Disconnected, RcClient.Instance.ConnectState);
        }

        [Fact]
        public void ServerOfAnotherVersionAnswersErrorVersionAndTheDialogShows()
        {
            // Its protocol id is one past the client's Login.PROTOCOL_ID, so the client's login is
            // answered with a version error.
            Reception other = new Reception(0, MMO.Common.Operations.Login.PROTOCOL_ID + 1);
            other.Start();
            try
            {
                Start("127.0.0.1:" + other.Port);
                Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<StartScreen>() != null));
                StartScreen screen = UnityEngine.Object.FindObjectOfType<StartScreen>();
                Assert.True(Play.Until(() => screen.m_versionErrorDlg.gameObject.activeSelf));
                // After ninety frames the Start level is still loaded and the first screen is
                // still alive, since Unity's == reports a destroyed object as null. The version
                // error therefore causes no reload.
                Play.Frames(90);
                Assert.Equal("Start", Application.loadedLevelName);
                Assert.True(screen != null);
            }
            finally
            {
                other.Stop();
            }
        }

        [Fact]
        public void ButtonsReloadTheLevelAndOpenTheUpdateLink()
        {
            Start("127.0.0.1:1", ", \"UpdateLink\": \"https://example.com/update\"");
            Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<StartScreen>() != null));
            StartScreen screen = UnityEngine.Object.FindObjectOfType<StartScreen>();
            // Console output is captured while Update is pressed and restored in finally. The link
            // is then looked for in what was written.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                screen.OnPressUpdate();
                Play.Frames(1);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("https://example.com/update", output.ToString());
            // A destroyed screen compares equal to null. So after one frame each button press has
            // reloaded the level, and a new StartScreen exists in place of the old one.
            Assert.True(screen == null);
            StartScreen reloaded = UnityEngine.Object.FindObjectOfType<StartScreen>();
            reloaded.OnPressRefrash();
            Play.Frames(1);
            Assert.True(reloaded == null);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<StartScreen>());
        }
    }
}
