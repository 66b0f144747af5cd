/*
 * Drives the hangar screen that Play.Hangar opens against the test server, and checks what it
 * shows and how it reacts to input. It covers the saved mech preview, the rate-us and
 * server-question dialogs, the menu pages, garage prices and buying, and stepping through the
 * customize list. Most checks read the children of the tank pivot, so after a change a frame must
 * pass before the preview is inspected.
 */
using System;
using System.Linq;
using Core;
using GameServer;
using LevelObjects;
using MMO.Client.Unity.Reseption;
using Reseption;
using UI;
using UI.Garage;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class HangarTests : ServerTest
    {
        /// <summary>
        /// Enumerating a Transform yields its direct children, so this lists only the first level
        /// of names, in order.
        /// </summary>
        static string[] Children(Transform parent)
        {
            return parent.Cast<Transform>().Select(t => t.name).ToArray();
        }

        [Fact]
        public void StartUpShowsThePlayerTheSavedMechTheRateUsDialogAndAPendingQuestion()
        {
            // A stored value of 0 keeps the rate-us dialog hidden on this first start.
            PlayerPrefs.SetInt("rateus", 0);
            SelectCharacterScreen screen = Play.Hangar(m_server);
            Assert.Equal("Player1", screen.m_playerName.text);
            Assert.Equal(new[] { "m_tanks_1(Clone)" }, Children(screen.m_tankPivot));
            Assert.False(screen.m_rateUsDlg.gameObject.activeSelf);

            // The server queues the question for the account while the client is offline, so the
            // next hangar start has to show it.
            RcClient.Instance.Disconnect();
            m_server.Ask(RcClient.Instance.Rc.AccountId, "Join the clan?");
            PlayerPrefs.SetInt("rateus", 7);
            screen = Play.Hangar(m_server);
            Assert.True(screen.m_rateUsDlg.gameObject.activeSelf);
            // Showing the dialog writes -99 back.
            Assert.Equal(-99, PlayerPrefs.GetInt("rateus"));
            Assert.True(screen.m_serverQuestionDlg.gameObject.activeSelf);
            Assert.Equal("Join the clan?", screen.m_serverQuestionDlg.m_message.text);
        }

        [Fact]
        public void PreviewReplacesTheMechWearsTheHatFallsBackToTheFirstTankAndIdles()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            LocalStorage.Instance.m_hatId = 4;
            screen.ChangePreviewTank(2);
            Play.Frames(1);
            Assert.Equal(new[] { "m_tanks_2(Clone)" }, Children(screen.m_tankPivot));
            Assert.NotNull(screen.CurrVehicleView.GetComponentInChildren<HatView>());

            // An index with no mech falls back to the first tank, m_tanks_0.
            screen.ChangePreviewTank(99);
            Play.Frames(1);
            Assert.Equal(new[] { "m_tanks_0(Clone)" }, Children(screen.m_tankPivot));

            Animator animator = screen.CurrVehicleView.m_animator;
            animator.SetInteger("Idle_Anim", -1);
            // This runs 5.1 seconds' worth of frames. At a frame time of 0.02 s that is 255
            // frames, which is enough for the idle animation to replace the -1 with a value from 0
            // to 4.
            Play.Frames((int)(5.1f / EngineLoop.FrameTime));
            Assert.InRange(animator.GetInteger("Idle_Anim"), 0, 4);
        }

        [Fact]
        public void MenuButtonsOpenAndCloseTheirPages()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            screen.OnOpenGarage();
            Assert.True(screen.m_garagePage.gameObject.activeSelf);
            Assert.False(screen.m_mainPage.gameObject.activeSelf);
            screen.OnPressBack();
            Assert.False(screen.m_garagePage.gameObject.activeSelf);
            Assert.True(screen.m_mainPage.gameObject.activeSelf);

            screen.OnOpenChangeNameDlg();
            Assert.True(screen.m_changeNameDlg.gameObject.activeSelf);
            screen.OnCloseChangeNameDlg();
            Assert.False(screen.m_changeNameDlg.gameObject.activeSelf);

            screen.OnPressShowSocialBtn();
            Assert.True(screen.m_social.gameObject.activeSelf);
            screen.OnPressBackSocialBtn();
            Assert.False(screen.m_social.gameObject.activeSelf);

            screen.OnPressArsenal();
            Assert.True(screen.m_arsenal.gameObject.activeSelf);
            screen.OnShowOptionsDlg();
            screen.OnPressShowBuyGoldsDlg();
            Assert.NotNull(screen.GetComponentInChildren<OptionsDlg>());
            Assert.NotNull(screen.GetComponentInChildren<BuyCoinsDlg>());
        }

        [Fact]
        public void GarageBuysWithGoldsAndOpensTheBuyDialogWhenShort()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            screen.OnOpenGarage();
            // The garage needs two frames after opening before its view and prices are ready.
            Play.Frames(2);
            GarageView garage = screen.m_garage;
            garage.OnPressNext();
            Play.Frames(1);
            Assert.Equal("150", garage.m_buyPrice.text);

            // The parachutes page offers the chosen parachute, not the hat; back on the skins page, the vehicle again.
            LocalStorage.Instance.m_hatId = 4;
            LocalStorage.Instance.m_parachuteId = 3;
            Play.Click(garage.m_btnParachutes);
            Assert.Equal("50", garage.m_buyPrice.text);
            Play.Click(garage.m_btnSkins);
            Play.Frames(1);
            Assert.Equal("150", garage.m_buyPrice.text);
            // At 150 golds the account cannot pay, so the buy dialog opens instead of a purchase.
            garage.OnPressBuyVehicle();
            Assert.NotNull(screen.GetComponentInChildren<BuyCoinsDlg>());

            // Mech 0 can be afforded. Buying it leaves the account with 0 golds, and the test
            // polls until the server's answer selects it.
            garage.ShowVehicle(0);
            Play.Frames(1);
            Assert.Equal(new[] { "m_tanks_0(Clone)" }, Children(screen.m_tankPivot));
            garage.OnPressBuyVehicle();
            Assert.True(Play.Until(() => screen.SelectedVehicle == 0));
            Rc rc = RcClient.Instance.Rc;
            Assert.Equal(0, rc.Golds);
            Assert.True(garage.IsActive(0));
        }

        [Fact]
        public void CustomizeSkipsHiddenMechsAndSendsOthersThanVipToTheGoldsDialog()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            UI.MechSetup.Customize customize = Object.FindObjectOfType<UI.MechSetup.Customize>();
            // Starting from mech 1, one press reaches mech 2 and the next wraps to mech 0. This
            // shows mech 3 is skipped while its show_in_game is 0.
            customize.OnPressNextMech();
            Play.Frames(1);
            Assert.Equal(new[] { "m_tanks_2(Clone)" }, Children(screen.m_tankPivot));
            customize.OnPressNextMech();
            Play.Frames(1);
            Assert.Equal(new[] { "m_tanks_0(Clone)" }, Children(screen.m_tankPivot));

            // Saving a mech that needs more golds leaves the default vehicle selected and opens
            // the golds dialog.
            customize.OnPressSave();
            Assert.Equal(LocalStorage.DEF_VEHICLE, screen.SelectedVehicle);
            Assert.NotNull(screen.GetComponentInChildren<BuyCoinsDlg>());

            // The first mech hidden and the last one shown: both ways wrap past the first onto the list's other end.
            StaticDb.Instance.vehicle[0].show_in_game.Value = 0;
            StaticDb.Instance.vehicle[3].show_in_game.Value = 1;
            // StaticDb is shared by every test, so the finally block puts both visibility flags
            // back even when an assert fails.
            try
            {
                customize.OnPressNextMech();
                customize.OnPressPrevMech();
                Assert.Equal("m_tanks_3(Clone)", screen.CurrVehicleView.name);
                customize.OnPressNextMech();
                Assert.Equal("m_tanks_1(Clone)", screen.CurrVehicleView.name);
            }
            finally
            {
                StaticDb.Instance.vehicle[0].show_in_game.Value = 1;
                StaticDb.Instance.vehicle[3].show_in_game.Value = 0;
            }
        }

        [Fact]
        public void HangarShowsTheLevelOfTheAccountsXp()
        {
            // An account with the starting XP shows level 1.
            Assert.Equal("1", Play.Hangar(m_server).m_levelName.text);
        }
    }
}
