/*
 * Hangar screen tests against the reception server that the ServerTest base starts for each test.
 * Each test logs in with Play.Hangar, presses buttons by object path or by handler, runs frames,
 * and waits for the server's replies with Play.Until. Tests share static state: PlayerPrefs,
 * GameSettings, and LocalStorage.Instance's access token. Some tests switch that token to act as a
 * second account and set it back before the next login. The explicit Dispose resets the sound and
 * auto-attack settings, then runs the base Dispose, which stops the server and drops the client.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using GameServer;
using MMO.Client.Unity.Operations;
using MMO.Common;
using MMO.Common.Operations;
using Reseption;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// xUnit builds one instance per test and calls IDisposable.Dispose after it. The class maps
    /// that interface to its own explicit method, so the settings reset runs first and then chains
    /// to the base one.
    /// </summary>
    public class OptionsTests : ServerTest, System.IDisposable
    {
        // The sound and auto-attack go back to a new install's, or the battles of the tests that follow lose their
        // attack stick.
        void System.IDisposable.Dispose()
        {
            // Both the key itself and its "OptionsDlg"-prefixed copy go to 0; leaving either at 1
            // would carry this test's choice into the next one.
            foreach (string option in new[] { GameSettings.PlayerPrefs_Sound, GameSettings.PlayerPrefs_AutoAttack })
            {
                PlayerPrefs.SetInt(option, 0);
                PlayerPrefs.SetInt("OptionsDlg" + option, 0);
            }
            // Drops the handler that the first test sets, so a later auto-attack change does not
            // call into a finished test's lambda.
            GameSettings.onChangeAutoAttack = null;
            // The zeroed prefs are applied at once, so the sound and auto-attack state match them
            // before the next test starts.
            GameSettings.ApplySound();
            GameSettings.ApplyAutoAttack();
            // Inside the class, a plain Dispose() call binds to the inherited public
            // ServerTest.Dispose, not to this explicit method, so it does not recurse; it stops
            // the server and clears RcClient.Instance.
            Dispose();
        }

        [Fact]
        public void OptionsApplyAndAreReadBackByTheNextDialog()
        {
            Play.Hangar(m_server);
            bool autoAttackChanged = false;
            // The flag records whether applying the dialog raises GameSettings' change callback.
            GameSettings.onChangeAutoAttack = () => autoAttackChanged = true;
            Play.Click("SelectCharacterScreen/m_header/OptionsBtn");
            // One frame lets the dialog opened by the click appear before FindObjectOfType looks
            // for it.
            Play.Frames(1);
            OptionsDlg options = Object.FindObjectOfType<OptionsDlg>();
            options.m_soundList.value = 1;
            options.m_autoAttackList.value = 1;
            options.m_sens.value = 0.42f;
            // The lists and the slider save and apply as they change.
            Assert.Equal(0f, AudioListener.volume);
            // The slider value is kept times 100 as an int: 0.42 becomes 42.
            Assert.Equal(42, PlayerPrefs.GetInt(GameSettings.PlayerPrefs_Sens));
            options.m_sens.value = 0.19f;
            options.OnPressApply();
            Play.Frames(1);
            // UnityEngine.Object overloads ==, so a destroyed dialog compares equal to null; Apply
            // closes the dialog within the next frame.
            Assert.True(options == null);
            // Index 1 of the auto-attack list leaves auto-attack enabled once applied, and the
            // change callback has run.
            Assert.True(GameSettings.AutoAttackEnable);
            Assert.True(autoAttackChanged);

            // A new dialog is opened to check that it reads back the sound choice saved by the
            // first one.
            Play.Click("SelectCharacterScreen/m_header/OptionsBtn");
            Play.Frames(1);
            options = Object.FindObjectOfType<OptionsDlg>();
            Assert.Equal(1, options.m_soundList.value);
            options.OnPressCancel();
            Play.Frames(1);
            Assert.True(options == null);
        }

        [Fact]
        public void ControlSchemeIsSavedAndOnlyItsPanelShows()
        {
            Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_header/OptionsBtn");
            Play.Frames(1);
            ControlSelector selector = Object.FindObjectOfType<ControlSelector>();
            // The true argument includes inactive panels; without it the hidden panel would be
            // missing and the two-element comparison below would fail.
            ControlsPanel[] panels = selector.GetComponentsInChildren<ControlsPanel>(true);
            // Clicking the second scheme button saves scheme 1 at once, with no Apply step.
            Play.Click(selector.m_arButtons[1]);
            Assert.Equal(1, PlayerPrefs.GetInt(GameSettings.PlayerPrefs_ControlId));
            // Exactly two panels are expected, and only the selected one's GameObject is active.
            Assert.Equal(new[] { false, true }, panels.Select(p => p.gameObject.activeSelf));
            // Selects scheme 0 again, since Dispose resets only the sound and auto-attack prefs.
            selector.OnSelect(0);
        }

        [Fact]
        public void NicknameIsCheckedHereAndOnTheServer()
        {
            string myToken = LocalStorage.Instance.m_accessToken;
            // Logging in with another token makes a second account, so the name "Taken" belongs to
            // someone else on this server.
            LocalStorage.Instance.m_accessToken = "other-player";
            SelectCharacterScreen screen = Play.Hangar(m_server);
            ChangeNameDlg dialog = screen.m_changeNameDlg.GetComponent<ChangeNameDlg>();
            screen.OnOpenChangeNameDlg();
            dialog.m_input.text = "Taken";
            dialog.OnPressOk();
            // Waits until the server's confirmation of the rename reaches the client's account
            // data.
            Assert.True(Play.Until(() => RcClient.Instance.Rc.UserName == "Taken"));

            // The own token is restored before the next login, which then reaches the first
            // account.
            LocalStorage.Instance.m_accessToken = myToken;
            screen = Play.Hangar(m_server);
            dialog = screen.m_changeNameDlg.GetComponent<ChangeNameDlg>();
            screen.OnOpenChangeNameDlg();
            // An empty name, a thirteen-letter one and one with a slash are each refused by the
            // dialog itself: the symbol error shows and the OK button stays.
            foreach (string bad in new[] { "", "ThirteenChars", "Bad/Name" })
            {
                dialog.m_input.text = bad;
                dialog.OnPressOk();
                Assert.True(dialog.m_errorInvalidSym.gameObject.activeSelf);
                Assert.True(dialog.m_buttonOk.gameObject.activeSelf);
            }
            // This name passes the local check but is already held, so the refusal comes from the
            // server and the name error shows only after its reply.
            dialog.m_input.text = "Taken";
            dialog.OnPressOk();
            Assert.True(Play.Until(() => dialog.m_errorInvalidName.gameObject.activeSelf));

            dialog.m_input.text = "Ace";
            // This time the button's onClick is invoked, the path a real press takes.
            Play.Click(dialog.m_buttonOk);
            Assert.True(Play.Until(() => screen.m_playerName.text == "Ace"));
            Assert.Equal("Ace", RcClient.Instance.Rc.UserName);
            // Success updates both the hangar header and the client's account name, and hides the
            // dialog.
            Assert.False(screen.m_changeNameDlg.gameObject.activeSelf);
        }

        [Fact]
        public void LanguageSwitchRefillsTheTexts()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            ButtonSelectLanguage language = Object.FindObjectOfType<ButtonSelectLanguage>();
            Text title = screen.m_header.Find("Title").GetComponent<Text>();
            // OnSelectLanguage takes the enum as an int index.
            language.OnSelectLanguage((int)ELanguage.Russian);
            // The header title changes within the call, with no frame run.
            Assert.Equal("Броня", title.text);
            Assert.Equal("Броня", LocalizedText.GetText("UPGRADE_NAME_Armor"));
            // The language list marks the entry whose m_eName is ELanguage.RU by showing its view.
            Assert.True(language.m_arLanguages.First(l => l.m_eName == ELanguage.RU).m_view.gameObject.activeSelf);
            // English is restored, which also puts the texts back for later tests.
            language.OnSelectLanguage((int)ELanguage.English);
            Assert.Equal("Armor", title.text);
        }

        [Fact]
        public void ProfileShowsNoVipAndSwitchesToALinkedAccount()
        {
            string myToken = LocalStorage.Instance.m_accessToken;
            LocalStorage.Instance.m_accessToken = "linked-player";
            Play.Hangar(m_server);
            bool linked = false;
            // From a second account, a ChangeAccount sync with the key "G1" ties that account to
            // the key; the same request sent later from the own account lists it.
            Cl2Rc_TrySaveLoadAcc.SendRequest(RcClient.Instance.Rc, EAccSynchType.AccSynchType_ChangeAccount, "G1", (h, r) => linked = true);
            Assert.True(Play.Until(() => linked));

            LocalStorage.Instance.m_accessToken = myToken;
            SelectCharacterScreen screen = Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_header/ProfileBtn");
            Play.Frames(1);
            UserProfileDlg profile = Object.FindObjectOfType<UserProfileDlg>();
            Assert.Equal("No", profile.m_vipTime.text);
            Assert.Equal(RcClient.Instance.Rc.UserName, profile.m_playerName.text);
            // Pressed twice while not connected, the sync waits once for the connection, and no longer than the dialog.
            FieldInfo connected = typeof(UM_GameServiceManager).GetField("OnPlayerConnected", BindingFlags.Static | BindingFlags.NonPublic);
            // Counts the subscribers whose target is this dialog; with no subscribers the field is
            // null, and the count is 0.
            System.Func<int> waits = () => ((System.Delegate)connected.GetValue(null))?.GetInvocationList().Count(d => ReferenceEquals(d.Target, profile)) ?? 0;
            profile.OnPressSynchGooglePlay();
            profile.OnPressSynchGooglePlay();
            Assert.Equal(1, waits());
            // The success mark stays hidden while the connection is awaited.
            Assert.False(profile.m_googleOk.gameObject.activeSelf);

            // The dialog's private reply handler is taken by reflection, so the reply to the
            // request sent below is processed as if the dialog had sent it.
            MethodInfo answer = typeof(UserProfileDlg).GetMethod("Responce_Cl2Rc_TrySaveLoadAcc", BindingFlags.Instance | BindingFlags.NonPublic);
            Cl2Rc_TrySaveLoadAcc.SendRequest(RcClient.Instance.Rc, EAccSynchType.AccSynchType_ChangeAccount, "G1", (h, r) => answer.Invoke(profile, new object[] { h, r }));
            Assert.True(Play.Until(() => profile.m_accountsList.childCount == 1));
            // Choosing the listed account writes its token to LocalStorage at once, and one frame
            // later the game is back in the Start level.
            profile.m_accountsList.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.Equal("linked-player", LocalStorage.Instance.m_accessToken);
            Play.Frames(1);
            Assert.Equal("Start", Application.loadedLevelName);
            // Once the dialog is gone, none of its connection handlers remain.
            Assert.Equal(0, waits());
            // Restoring and saving the own token keeps the stored token from pointing at the
            // linked account in later tests.
            LocalStorage.Instance.m_accessToken = myToken;
            LocalStorage.Instance.Save();
        }

        [Fact]
        public void AnsweredQuestionIsKeptAndTheNextOneShows()
        {
            Play.Hangar(m_server);
            RcClient.Instance.Disconnect();
            // Both questions go to account id 1 while the client is disconnected, and are
            // delivered at the next login.
            m_server.Ask(1, "First?");
            m_server.Ask(1, "Second?");
            SelectCharacterScreen screen = Play.Hangar(m_server);
            Assert.Equal("First?", screen.m_serverQuestionDlg.m_message.text);
            // OK answers the first question and shows the second one in the same dialog, with no
            // frame run.
            screen.m_serverQuestionDlg.OnPressOk();
            Assert.Equal("Second?", screen.m_serverQuestionDlg.m_message.text);
            screen.m_serverQuestionDlg.OnPressCancel();
            Assert.False(screen.m_serverQuestionDlg.gameObject.activeSelf);

            // The frames give the answers time to be sent before the client disconnects.
            Play.Frames(5);
            RcClient.Instance.Disconnect();
            screen = Play.Hangar(m_server);
            // At the next login, neither answered question is shown again.
            Assert.False(screen.m_serverQuestionDlg.gameObject.activeSelf);
        }

        /// <summary>
        /// Gives the current account a reward with that XP and collects it in the reward dialog, as
        /// Play.Buy does for gold. The last wait compares the total with xp, so the account must
        /// start at 0 XP: on a fresh account, giving 120 makes Xp reach 120.
        /// </summary>
        static void EarnXp(Reception server, int xp)
        {
            server.GiveReward(RcClient.Instance.Rc.AccountId, 0, 0, xp);
            Assert.True(Play.Until(() => RcClient.Instance.Rc.Rewards.Count == 2));
            Object.FindObjectOfType<RewardEndGameDlg>().OnPressGetReward();
            Assert.True(Play.Until(() => RcClient.Instance.Rc.Xp == xp));
        }

        [Fact]
        public void TopListShowsTheRankingByXp()
        {
            string myToken = LocalStorage.Instance.m_accessToken;
            // A second account earns 200 XP, so it ranks above the own account, which earns 120.
            LocalStorage.Instance.m_accessToken = "best-player";
            Play.Hangar(m_server);
            EarnXp(m_server, 200);
            LocalStorage.Instance.m_accessToken = myToken;
            Play.Hangar(m_server);
            EarnXp(m_server, 120);
            SelectCharacterScreen screen = Play.Hangar(m_server);
            TopPlayerView top = screen.GetComponentInChildren<TopPlayerView>();
            // The top list fills after a reply, so the wait is on the second row showing this
            // account's 120.
            Assert.True(Play.Until(() => top.m_itemsTop5[1].m_xp.text == "120"));
            Assert.Equal("200", top.m_itemsTop5[0].m_xp.text);
            // The strip around the own place reads: place 1 above, the own place 2, and "-" where
            // no one ranks below.
            Assert.Equal(new[] { "1", "2", "-" }, top.m_itemsMyPos.Select(i => i.m_position.text));
            Assert.Equal(RcClient.Instance.Rc.UserName, top.m_itemsMyPos[1].m_name.text);

            // The first has no one above, and still sees its own place and the one below.
            LocalStorage.Instance.m_accessToken = "best-player";
            // Logs in as the first account; the own token is restored right after, since the login
            // has already used it.
            top = Play.Hangar(m_server).GetComponentInChildren<TopPlayerView>();
            LocalStorage.Instance.m_accessToken = myToken;
            Assert.True(Play.Until(() => top.m_itemsTop5[0].m_xp.text == "200"));
            Assert.Equal(new[] { "-", "1", "2" }, top.m_itemsMyPos.Select(i => i.m_position.text));
        }

        [Fact]
        public void SmallScreensSizeTheStripAndShowVip()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            MessageBox messages = screen.GetComponentInChildren<MessageBox>();
            // Two empty entries are added to the message container, and after one frame the
            // background's width is checked.
            new GameObject("a").transform.SetParent(messages.m_messages);
            new GameObject("b").transform.SetParent(messages.m_messages);
            Play.Frames(1);
            Assert.Equal(388f, messages.m_bg.sizeDelta.x);

            Play.Frames(2);
            // The VIP-only object is hidden for this account.
            Assert.False(screen.GetComponentInChildren<ShowIfVip>().m_object.gameObject.activeSelf);
        }

        [Fact]
        public void AQuestionAskedWhileOneIsOpenWaitsForTheAnswer()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            // Both questions go to the account logged in now, so they arrive while the hangar is
            // open.
            m_server.Ask(RcClient.Instance.Rc.AccountId, "One?");
            m_server.Ask(RcClient.Instance.Rc.AccountId, "Two?");
            // The client holds one task while the first question is open.
            Assert.True(Play.Until(() => RcClient.Instance.Rc.Tasks.Count == 1));
            Assert.Equal("One?", screen.m_serverQuestionDlg.m_message.text);
            screen.m_serverQuestionDlg.OnPressOk();
            Assert.Equal("Two?", screen.m_serverQuestionDlg.m_message.text);
        }

        [Fact]
        public void ProfileShowsTheVipTimeLeft()
        {
            Play.Hangar(m_server);
            // A purchase with a fresh GUID as its id makes the account VIP; the wait ends when the
            // client sees it.
            RcClient.Instance.Rc.TryBuyMoney(888, System.Guid.NewGuid().ToString(), "P", null);
            Assert.True(Play.Until(() => RcClient.Instance.Rc.IsVip));
            Play.Click("SelectCharacterScreen/m_header/ProfileBtn");
            Play.Frames(1);
            // The pattern accepts the full time or any second in the minute below it, so a few
            // frames between the grant and the dialog do not fail the check.
            Assert.Matches("^(720:00:00|719:59:..)$", Object.FindObjectOfType<UserProfileDlg>().m_vipTime.text);
        }
    }
}
