/*
 * Profile dialog that shows the user name and VIP end time every frame, opens the rename and buy
 * dialogs, and links the account to Google Play. The sync button connects the game service if
 * needed; once a player is available, it sends the player id to the server. A successful reply
 * lists other accounts tied to it, and choosing one stores its access token and restarts from the
 * Start scene.
 */
namespace UI
{
    using System;
    using MMO.Client.Unity.Operations;
    using MMO.Client.Unity.Reseption;
    using MMO.Common;
    using MMO.Common.Operations;
    using SA.Common.Pattern;
    using UnityEngine;
    using UnityEngine.UI;

    public class UserProfileDlg : MonoBehaviour
    {
        public ChangeNameDlg m_changeNameDlg;
        public Transform m_selectAccountDlg;
        public Transform m_accountsList;
        public Button m_accountListPref;
        public Transform m_googleOk;
        public SelectCharacterScreen m_root;
        public Text m_vipTime;
        public Text m_playerName;

        private void Update()
        {
            // Without VIP the label reads "No"; otherwise the VIP end seconds are formatted by
            // Core.Game.Time2Str.
            if (!Reseption.RcClient.Instance.Rc.IsVip)
            {
                this.m_vipTime.text = "No";
            }
            else
            {
                this.m_vipTime.text = Core.Game.Time2Str(Reseption.RcClient.Instance.Rc.VipEndSecondsTime);
            }
            this.m_playerName.text = Reseption.RcClient.Instance.Rc.UserName;
        }

        public void OnPressBuyVip()
        {
            base.gameObject.SetActive(false);
            this.m_root.OnPressShowBuyGoldsDlg();
        }

        public void OnPressChangeName()
        {
            this.m_changeNameDlg.gameObject.SetActive(true);
        }

        public void OnPressChangeNameClose()
        {
            this.m_changeNameDlg.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // OnPlayerConnected is a static event, so without removal it would keep calling this
            // destroyed dialog.
            UM_GameServiceManager.OnPlayerConnected -= new Action(this.UM_OnPlayerConnected);
        }

        public void OnPressCloseSelectAcc()
        {
            this.m_selectAccountDlg.gameObject.SetActive(false);
        }

        public void OnPressSynchGooglePlay()
        {
            if (!Singleton<UM_GameServiceManager>.Instance.IsConnected)
            {
                // Removing before adding keeps a single subscription even after repeated presses.
                UM_GameServiceManager.OnPlayerConnected -= new Action(this.UM_OnPlayerConnected);
                UM_GameServiceManager.OnPlayerConnected += new Action(this.UM_OnPlayerConnected);
                Singleton<UM_GameServiceManager>.Instance.Connect();
            }
            else
            {
                // When already connected, the request is sent at once.
                this.UM_OnPlayerConnected();
            }
        }

        /// <summary>
        /// Handles the account sync reply. On success the old account buttons are destroyed and the
        /// Google check mark is shown; the selection list opens only when the reply has no error
        /// and lists at least one other account.
        /// </summary>
        private void Responce_Cl2Rc_TrySaveLoadAcc(IOperationHandler handler, EOpRet ret)
        {
            if (ret == EOpRet.Success)
            {
                for (int i = 0; i < this.m_accountsList.childCount; i++)
                {
                    UnityEngine.Object.Destroy(this.m_accountsList.GetChild(i).gameObject);
                }
                this.m_googleOk.gameObject.SetActive(true);
                MMO.Client.Unity.Operations.Cl2Rc_TrySaveLoadAcc.Handler trySaveLoadHandler = handler as MMO.Client.Unity.Operations.Cl2Rc_TrySaveLoadAcc.Handler;
                if ((trySaveLoadHandler.Response.m_error == 0) && (trySaveLoadHandler.Response.m_otherAccounts.Count > 0))
                {
                    this.m_selectAccountDlg.gameObject.SetActive(true);
                    // m_otherAccounts maps an access token to the label shown on its button.
                    foreach (string accessToken in trySaveLoadHandler.Response.m_otherAccounts.Keys)
                    {
                        Button button = UnityEngine.Object.Instantiate<Button>(this.m_accountListPref);
                        button.transform.SetParent(this.m_accountsList, false);
                        button.transform.GetComponentInChildren<Text>().text = trySaveLoadHandler.Response.m_otherAccounts[accessToken];
                        // Each foreach iteration has its own accessToken, so every button keeps
                        // its own token.
                        button.onClick.AddListener(delegate {
                            // The chosen token is saved to local storage before the client
                            // disconnects and the Start scene is loaded.
                            Core.LocalStorage.Instance.m_accessToken = accessToken;
                            Core.LocalStorage.Instance.Save();
                            Reseption.RcClient.Instance.Disconnect();
                            Application.LoadLevel("Start");
                        });
                    }
                }
            }
        }

        private void UM_OnPlayerConnected()
        {
            // Uses the connected player's Google Play player id as the identifier for an
            // account-change sync.
            string identifier = Singleton<GooglePlayManager>.Instance.player.playerId;
            MMO.Client.Unity.Operations.Cl2Rc_TrySaveLoadAcc.SendRequest(Reseption.RcClient.Instance.Rc, EAccSynchType.AccSynchType_ChangeAccount, identifier, new Action<IOperationHandler, EOpRet>(this.Responce_Cl2Rc_TrySaveLoadAcc));
        }
    }
}
