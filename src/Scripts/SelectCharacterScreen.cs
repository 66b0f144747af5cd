/*
 * Drives the pre-match screen: it keeps a preview model of the selected vehicle under m_tankPivot,
 * switches between the main page, garage, arsenal and dialogs by toggling GameObjects, and turns
 * the group held by RcClient.Instance.Rc into start/ready buttons and group requests. Start runs
 * as a coroutine. It subscribes to Rc events, shows the first queued server question, counts
 * launches for the rate-us dialog, waits for IAP to initialize and may then wait for a start ad.
 * Update polls the connection and group every frame. OnDestroy removes the handlers Start added.
 * The selected vehicle and hat id live in LocalStorage, where StarterPackBanner also changes them.
 */
using MMO.Client.Unity.Game;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common.NetData;
using MMO.Common.Operations;
using SA.Common.Pattern;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Personalization;
using LevelObjects;
using Reseption;
using UI.Arsenal;
using UI.Garage;
using UI.Social;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class SelectCharacterScreen : MonoBehaviour
    {
        public Text m_playerName;
        public Text m_levelName;
        public Transform m_optionsDlgPref;
        public Transform m_changeNameDlg;
        public BuyCoinsDlg m_buyGoldsDlgPref;
        public SocialDlg m_social;
        public Transform m_header;
        public ArsenalView m_arsenal;
        public GarageView m_garage;
        public Transform m_mainPage;
        public Transform m_garagePage;
        public Transform m_tankPivot;
        public Transform m_socialDlg;
        public Transform m_rateUsDlg;
        public Transform m_customGameDlg;
        public Transform m_clansDlg;
        public Transform m_ourAdsBanner;
        public Button m_startBtn;
        public Button m_readyBtn;
        public Button m_notReadyBtn;
        public ServerQuestionMessage m_serverQuestionDlg;

        private bool m_bShowOptions = false;
        private Transform m_optionsDlg;
        private IAP m_inapp;

        private EGarageScreenState m_eState;
        /// <summary>
        /// Starts as START, so the first SetButtonsState(START) call changes nothing and the
        /// buttons keep the visibility set up in the scene.
        /// </summary>
        private StartButtonsState m_buttonsState = StartButtonsState.START;
        private TankView m_currSelectedTankView;

        /// <summary>
        /// Seconds counter for the idle animation cycle in Update; it goes negative after each
        /// random pick so that the pick can be cleared later.
        /// </summary>
        private float m_idleAnimation;

        /// <summary>
        /// Null until ChangePreviewTank first runs; Start calls it before any Update frame.
        /// </summary>
        public TankView CurrVehicleView
        {
            get { return m_currSelectedTankView; }
        }

        /// <summary>
        /// Backed directly by LocalStorage, so the selection survives scene loads; every assignment
        /// saves storage immediately.
        /// </summary>
        public int SelectedVehicle
        {
            get
            {
                return LocalStorage.Instance.m_selectedMech;
            }
            set
            {
                LocalStorage.Instance.m_selectedMech = value;
                LocalStorage.Instance.Save();
            }
        }

        /// <summary>
        /// Replaces the preview instead of reusing it: the old view's GameObject is destroyed and a
        /// fresh one is instanced under m_tankPivot for vehicle iId.
        /// </summary>
        public void ChangePreviewTank(int iId)
        {
            if (m_currSelectedTankView != null)
            {
                Destroy(m_currSelectedTankView.gameObject);
            }

            m_currSelectedTankView = Factory.Instance.InstanceTankView(iId, m_tankPivot);
            m_currSelectedTankView.transform.localScale = Vector3.one;
            // Resets the new view to weapon type 0 and switches animator layer 1 off, so the
            // preview plays without a weapon pose.
            m_currSelectedTankView.m_animator.SetInteger("WeaponType_int", 0);
            m_currSelectedTankView.m_animator.SetLayerWeight(1, 0);

            // The hat is read from LocalStorage on every rebuild, which is how a hat set elsewhere
            // (StarterPackBanner after a purchase) shows up on the preview.
            m_currSelectedTankView.SetHat(LocalStorage.Instance.m_hatId);
        }
		
		private bool IsValid(int id)
        {
            if (id < 0)
                return false;
            if (!StaticDb.Instance.weapon.ContainsKey(id))
                return false;
            return true;
        }

        /// <summary>
        /// Walks Factory.Instance.m_weapons in index order and returns the first index whose prefab
        /// is non-null and whose StaticDb weapon entry at the same index has the slot type that
        /// WeaponSlot maps type to. The two tables must line up by index, because the entry is
        /// looked up with the same i. If nothing matches, 14 is returned.
        /// </summary>
        private int GetDefault(Core.Weapon.ESlotType type)
        {
            for (int i = 0; i < Factory.Instance.m_weapons.Length; ++i)
            {
                var prefab = Factory.Instance.m_weapons[i];
                if (prefab == null)
                    continue;

                var data = StaticDb.Instance.weapon[i];
                var curSlot = data.weapon_slot_type_id.Value;
                if (curSlot != (int)Core.Weapon.WeaponSlot.GetWeaponSlotType(type))
                    continue;
                return i;
            }

            return 14;
        }

        /// <summary>
        /// Restores the main page and hides every other page and dialog, then rebuilds the preview
        /// from the stored selection so it matches that selection again.
        /// </summary>
        public void OnPressBack()
        {
            m_mainPage.gameObject.SetActive(true);
            m_rateUsDlg.gameObject.SetActive(false);
            m_socialDlg.gameObject.SetActive(false);
            m_garagePage.gameObject.SetActive(false);
            m_garage.gameObject.SetActive(false);
            m_eState = EGarageScreenState.eMAIN;

            ChangePreviewTank(LocalStorage.Instance.m_selectedMech);
        }

        /// <summary>
        /// OnOpenGarage runs first so the garage page is active before its GarageView is asked to
        /// show vehicle id.
        /// </summary>
        public void OnOpenGarageAndSelectVehicle(int id)
        {
            OnOpenGarage();
            var garageView = m_garagePage.GetComponent<GarageView>();
            garageView.ShowVehicle(id);
        }

        public void OnOpenGarage()
        {
            m_rateUsDlg.gameObject.SetActive(false);
            m_socialDlg.gameObject.SetActive(false);
            m_mainPage.gameObject.SetActive(false);
            m_garagePage.gameObject.SetActive(true);
            m_eState = EGarageScreenState.eGARAGE;
        }

        public void OnOpenCastomize()
        {
            m_mainPage.gameObject.SetActive(false);
            m_garagePage.gameObject.SetActive(false);
            m_eState = EGarageScreenState.eCASTOMIZE;
        }

        public void OnPressOpenBuyWeapons()
        {
            m_mainPage.gameObject.SetActive(false);
        }

        public void OnPressOpenFb()
        {
            m_socialDlg.gameObject.SetActive(true);
        }

        public void OnOpenChangeNameDlg()
        {
            m_changeNameDlg.gameObject.SetActive(true);
        }

        public void OnCloseChangeNameDlg()
        {
            m_changeNameDlg.gameObject.SetActive(false);
        }

        /// <summary>
        /// Every call instantiates a new copy of the prefab as a child of this screen; Update
        /// clears m_bShowOptions once that copy has been destroyed.
        /// </summary>
        public void OnShowOptionsDlg()
        {
            m_optionsDlg = Instantiate(m_optionsDlgPref);
            m_optionsDlg.SetParent(transform, false);
            m_bShowOptions = true;
        }

        public void OnPressShowSocialBtn()
        {
            m_social.gameObject.SetActive(!m_social.gameObject.activeInHierarchy);
        }

        public void OnPressBackSocialBtn()
        {
            m_header.gameObject.SetActive(true);
            m_social.gameObject.SetActive(false);
        }

        /// <summary>
        /// Looks up the local player's entry in the group and asks the server to flip its ready
        /// flag. Nothing changes locally; the buttons follow only after Update sees the new flag.
        /// Without a group the press does nothing.
        /// </summary>
        public void OnPressStartReady()
        {
            if (RcClient.Instance.Rc.Group != null)
            {
                foreach (var member in RcClient.Instance.Rc.Group.Members)
                {
                    if (member == null)
                        continue;

                    if (member.accountId != RcClient.Instance.Rc.AccountId)
                        continue;

                    if (member.ready)
                    {
                        Cl2Rc_GroupAction.SendRequest(RcClient.Instance.Rc, EGroupAction.READY_NO, null);
                    }
                    else
                    {
                        Cl2Rc_GroupAction.SendRequest(RcClient.Instance.Rc, EGroupAction.READY_YES, null);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for Rc.OnChangeGroupState, registered in Start. Only GAME_CREATED has an effect:
        /// it loads the Lobby scene.
        /// </summary>
        public void OnChangeGroupState(Rc2Cl_ChangeGroupState data)
        {
            if (data.m_state == (byte)EGroupState.GAME_CREATED)
            {
                Application.LoadLevel("Lobby");
            }
        }

        public void OnPressStartBtn()
        {
            OnPressStartDeathmatch();
        }

        /// <summary>
        /// Called by name through Invoke in OnPressStartDeathmatch, so renaming it stops the
        /// delayed load.
        /// </summary>
        private void LoadMapDelayed()
        {
            Application.LoadLevel("Map");
        }
        
        public void OnPressStartDeathmatch()
        {
            // Cleared first so that only the IsAppleReviw branch below leaves a local game set.
            MMO.Client.Unity.NetSettings.IsLocalGame = false;

            // When IsAppleReviw is true, the group flow is bypassed: the game is initialised
            // against localhost, the Map scene loads after one second, and the start button is
            // disabled so the press cannot repeat during that second.
            if (Game.Instance.IsAppleReviw())
            {
                GameSettings gs = new GameSettings();
                MMO.Client.Unity.NetSettings.IsLocalGame = true;
                gs.ServerAddress = "localhost";
                gs.ApplicationName = "MMO";
                Game.Instance.Init(gs);

                Invoke("LoadMapDelayed", 1.0f);
                m_startBtn.interactable = false;
                return;
            }

            // A solo player has no group, so the press goes straight to the Lobby scene.
            if (RcClient.Instance.Rc.Group == null)
            {
                Application.LoadLevel("Lobby");
                return;
            }

            // The first entry of Members counts as the leader, and only the leader may start. This
            // indexes Members[0] without a null or length check.
            bool bIsLeader = false;
            var members = RcClient.Instance.Rc.Group.Members;
            var leaderMember = members[0];
            if (leaderMember.accountId == RcClient.Instance.Rc.AccountId)
            {
                bIsLeader = true;
            }

            if (!bIsLeader)
            {
                return;
            }

            int ready = 0;
            bool bAnyReady = false;
            foreach (var member in members)
            {
                if (member == null)
                    continue;

                // если есть хоть 1 чел с аке, то можно стартануть
                if (member.ready)
                    bAnyReady = true;
                ++ready;
            }

            // The request goes out if any non-null member, the leader included, is ready. The
            // server decides whether the game really starts, and OnChangeGroupState then reacts.
            if (bAnyReady)
            {
                Cl2Rc_GroupAction.SendRequest(RcClient.Instance.Rc, EGroupAction.START_GAME, null);
            }
        }

        /// <summary>
        /// Connects the game service if needed, then opens the achievements UI straight away
        /// without waiting for the connection.
        /// </summary>
        public void OnPressShowAchievements()
        {
            if (!UM_GameServiceManager.Instance.IsConnected)
                UM_GameServiceManager.Instance.Connect();

            UM_GameServiceManager.Instance.ShowAchievementsUI();
        }

        public void OnChangePlayerName()
        {
            m_playerName.text = Game.Instance.LocalizeString(Rc.Instance.UserName);
        }

        public void OnPressShowBuyGoldsDlg()
        {
            var dlg = Instantiate(m_buyGoldsDlgPref);
            dlg.transform.SetParent(transform, false);
        }
        public void OnPressOpenCustomGameDlg()
        {
            m_customGameDlg.gameObject.SetActive(true);
        }

        public void OnPressOpenClansDlg()
        {
            m_clansDlg.gameObject.SetActive(true);
        }

        public void OnPressArsenal()
        {
            m_mainPage.gameObject.SetActive(false);
            m_arsenal.gameObject.SetActive(true);
        }

        public void OnPressGarage()
        {
            m_mainPage.gameObject.SetActive(false);
            m_garage.gameObject.SetActive(true);
        }

        // Use this for initialization
        private IEnumerator Start()
        {
            // Analytics is keyed by the account id, so the Rc login has to be complete before this
            // screen loads.
            Utils.Analytics.AnalyticsManager.Instance.Init(RcClient.Instance.Rc.AccountId.ToString());

            RcClient.Instance.Rc.OnChangeGroupState += OnChangeGroupState;
            // On entering the screen, a player who is in a group is marked not ready again.
            if (RcClient.Instance.Rc.Group != null)
            {
                Cl2Rc_GroupAction.SendRequest(RcClient.Instance.Rc, EGroupAction.READY_NO, null);
            }

            GC.Collect();

            ChangePreviewTank(LocalStorage.Instance.m_selectedMech);

            m_playerName.text = Game.Instance.LocalizeString(Rc.Instance.UserName);
            m_levelName.text = Game.Xp2LevelName(Rc.Instance.Xp);

            // The cached factory objects are dropped between two full collections, after the
            // preview model has been built.
            Factory.Instance.Cleanup();
            GC.Collect();
            
            Fabric.Answers.Answers.LogLogin("guid", true);

            // Launch counter kept in PlayerPrefs. Stored values 0 through 7 are read on the first
            // eight launches, so the dialog shows on the eighth. The counter is then set to -100
            // and saved as -99, so the next showing comes on the 107th launch after that.
            int rateusCount = PlayerPrefs.GetInt("rateus", 0);
            if (rateusCount > 6)
            {
                m_rateUsDlg.gameObject.SetActive(true);
                rateusCount = -100;
            }
            ++rateusCount;

            PlayerPrefs.SetInt("rateus", rateusCount);
            PlayerPrefs.Save();

			// Only the first queued question is shown here. ServerQuestionMessage takes the next
			// one from the same list each time one is answered.
			if (RcClient.Instance.Rc.Tasks != null && RcClient.Instance.Rc.Tasks.Count > 0)
            {
                var task = RcClient.Instance.Rc.Tasks[0];
                RcClient.Instance.Rc.Tasks.Remove(task);
                OnServerQuestionTask(task);
            }
            // Registered after the queued task is consumed, so later questions arrive through the
            // event.
            RcClient.Instance.Rc.OnServerQuestionTask += OnServerQuestionTask;
            RcClient.Instance.Rc.OnGift += OnGift;

            IAP.Instance.Init();
            m_inapp = IAP.Instance;
            // Polls every 0.1 s until IAP reports initialized, then completes pending purchases
            // once. The coroutine waits here as long as initialization takes.
            while (true)
            {
                if (!m_inapp.IsInitialized())
                    yield return new WaitForSeconds(0.1f);
                else
                {
                    m_inapp.CompliteAllPurchase();
                    break;
                }
            }

            // Ads are skipped for VIP users or when the remote setting is false. Otherwise the
            // loop ends as soon as an ad is ready and ShowInStart succeeds.
            var show = RemoteSettings.GetBool("AdsShowOnStart", true);
            if (show && !IAP.IsVipUser())
            {
                float startTime = Time.time;
                while (true)
                {
                    if (AdsManager.Instance.IsReady() && AdsManager.Instance.ShowInStart())
                        break;

                    yield return new WaitForSeconds(0.1f);

                    // After one second, the loop gives up only if NoAdsCount is above 2, showing
                    // the game's own banner when remote settings allow. Otherwise it keeps polling
                    // every 0.1 s.
                    if (Time.time - startTime > 1.0f)
                    {
                        if (AdsManager.Instance.NoAdsCount > 2)
                        {
                            if (RemoteSettings.GetBool("AdsOurBanners", true))
                            {
                                m_ourAdsBanner.gameObject.SetActive(true);
                                Utils.Analytics.AnalyticsManager.Instance.OnShowOurBanner();
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the question text and its guid to the dialog, which keeps the guid for its
        /// answer.
        /// </summary>
        void OnServerQuestionTask(Rc2Cl_QuestionTask task)
        {
            m_serverQuestionDlg.Show(task.m_text, task.m_guid);
        }

        void OnGift()
        {
            // The true argument lets GetComponentInChildren find the RewardDlg while it is still
            // inactive.
            GetComponentInChildren<RewardDlg>(true).gameObject.SetActive(true);
        }

        void OnDestroy()
        {
            // Rc is reached through a static instance and outlives this scene, so the handlers are
            // removed here to keep it from calling into a destroyed screen.
            RcClient.Instance.Rc.OnChangeGroupState -= OnChangeGroupState;
            RcClient.Instance.Rc.OnServerQuestionTask -= OnServerQuestionTask;
            RcClient.Instance.Rc.OnGift -= OnGift;
        }

        #region private

        /// <summary>
        /// Acts only when the state changes. It hides all three buttons and then shows the one for
        /// the new state; MEMBERS_NOT_READY leaves all three hidden.
        /// </summary>
        void SetButtonsState(StartButtonsState state)
        {
            if (state != m_buttonsState)
            {
                m_buttonsState = state;

                m_startBtn.gameObject.SetActive(false);
                m_readyBtn.gameObject.SetActive(false);
                m_notReadyBtn.gameObject.SetActive(false);

                switch (m_buttonsState)
                {
                    case StartButtonsState.START:
                        m_startBtn.gameObject.SetActive(true);
                        break;
                    case StartButtonsState.READY:
                        m_readyBtn.gameObject.SetActive(true);
                        break;
                    case StartButtonsState.NOT_READY:
                        m_notReadyBtn.gameObject.SetActive(true);
                        break;
                    case StartButtonsState.MEMBERS_NOT_READY:
                        break;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // A lost connection sends the player back to the Start scene; this check runs every
            // frame.
            if (RcClient.Instance.Rc.ConnectState == ERcConnectState.eDisconnected)
            {
                Application.LoadLevel("Start");
            }

            if (RcClient.Instance.Rc.Group != null)
            {
                // The local player is the leader when Members[0] carries their account id.
                if (RcClient.Instance.Rc.Group.Members[0].accountId == RcClient.Instance.Rc.AccountId)
                {
                    // headerbar and buttons
                    if (!RcClient.Instance.Rc.Group.Members[0].ready)
                    {
                        SetButtonsState(StartButtonsState.READY);
                    }
                    else
                    {
                        // With the leader ready, START appears only if every non-null member is
                        // ready. A single unready member gives MEMBERS_NOT_READY, which hides
                        // every button.
                        int ready = 0;
                        bool bAllReady = true;
                        foreach (var member in RcClient.Instance.Rc.Group.Members)
                        {
                            if (member == null)
                                continue;
                            ++ready;
                            if (!member.ready)
                                bAllReady = false;
                        }

                        if (bAllReady)
                        {
                            SetButtonsState(StartButtonsState.START);
                        }
                        else
                        {
                            SetButtonsState(StartButtonsState.MEMBERS_NOT_READY);
                        }
                    }
                }
                else
                {
                    // A non-leader gets READY while not ready and NOT_READY once ready, which lets
                    // them toggle through OnPressStartReady.
                    foreach (var member in RcClient.Instance.Rc.Group.Members)
                    {
                        if (member == null)
                            continue;

                        if (member.accountId == RcClient.Instance.Rc.AccountId)
                        {
                            if (!member.ready)
                            {
                                SetButtonsState(StartButtonsState.READY);
                            }
                            else
                            {
                                SetButtonsState(StartButtonsState.NOT_READY);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a group the plain start button is shown.
                SetButtonsState(StartButtonsState.START);
            }

            // A destroyed Unity object compares equal to null, so this notices when the options
            // dialog closes itself.
            if (m_bShowOptions && m_optionsDlg == null)
            {
                m_bShowOptions = false;
            }

            // Every 6 seconds (the counter runs from -1 up past 5) a random idle animation from 0
            // to 4 is picked.
            m_idleAnimation += Time.deltaTime;
            if (m_idleAnimation > 5.0f)
            {
                m_idleAnimation = -1.0f;
                m_currSelectedTankView.m_animator.SetInteger("Idle_Anim", UnityEngine.Random.Range(0, 5));
            }
            else if (m_idleAnimation < 0 && m_idleAnimation > -0.5f)
            {
                // While the counter is between -0.5 and 0, that is 0.5 to 1 s after a pick, the
                // parameter is held at 0 so the picked animation is triggered only once.
                m_currSelectedTankView.m_animator.SetInteger("Idle_Anim", 0);
            }
        }

        #endregion
    }

} // namepsace UI
