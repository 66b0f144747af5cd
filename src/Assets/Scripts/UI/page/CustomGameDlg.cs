/*
 * Runs the custom-game dialog, which has one page listing open rooms to join and another page for
 * creating a room. Opening it asks the server for the game server list. That response fills the
 * region dropdown and starts Lobby.CollectServersPing with RefrashGamesList as its callback.
 * RefrashGamesList then asks for open rooms and rebuilds the list rows. m_gameListLocker covers
 * the list while a request or the password prompt is pending, and both the failure and success
 * paths of each list response hide it again. A temporary Lobby object is created on entering the
 * create page and destroyed on going back or exiting.
 */
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common;
using MMO.Common.Operations;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;


namespace UI
{
    public class CustomGameDlg : MonoBehaviour
    {
        public Transform    m_selectGamePage;
        public Transform    m_createGamePage;
        public Color        m_gameListItemColor1;
        public Color        m_gameListItemColor2;
        public GameListItem m_gameListItemPref;
        public RectTransform m_gameList;
        /// <summary>
        /// Overlay over the room list while a request or the password prompt is open; GameListItem
        /// also turns it on directly before a public join.
        /// </summary>
        public Transform    m_gameListLocker;
        public Dropdown     m_cgMaxPlayers;
        public Dropdown     m_cgRegion;
        public Toggle       m_cgIsPrivateGame;
        public InputField   m_cgPassword;
        /// <summary>
        /// Overlay shown while a create request is in flight; only a failed response hides it
        /// again.
        /// </summary>
        public Transform    m_dlgLocker;

        public Transform m_enterPasswordDlg;
        public InputField m_password;

        /// <summary>
        /// Temporary Lobby made by OnPressCreateNewGame; Exit and Back destroy it and reset this to
        /// null.
        /// </summary>
        private Lobby m_lobby = null;
        /// <summary>
        /// Set by ShowPasswordDlg and invoked with the typed password by OnPressOkPasswordDlg, so
        /// ShowPasswordDlg must run first.
        /// </summary>
        private Action<string> m_onPasswordOk;

        private void OnEnable()
        {
            // Each opening starts with the password prompt closed and the list locked until the
            // server list response arrives.
            m_enterPasswordDlg.gameObject.SetActive(false);
            m_gameListLocker.gameObject.SetActive(true);
            Cl2Rc_GetGameServersList.SendRequest(Reseption.RcClient.Instance.Rc, Responce_GetGameServersList);
        }

        public void OnPressCancelPasswordDlg()
        {
            // Cancel also unlocks the list, since no join request was sent.
            m_enterPasswordDlg.gameObject.SetActive(false);
            m_gameListLocker.gameObject.SetActive(false);
        }

        public void OnPressOkPasswordDlg()
        {
            m_enterPasswordDlg.gameObject.SetActive(false);
            // The list stays locked here; the join response unlocks it only on failure, through
            // OnJoinGameFauled.
            m_onPasswordOk(m_password.text);            
        }

        public void RefrashGamesList()
        {
            m_gameListLocker.gameObject.SetActive(true);
            Cl2Rc_GetOpenGameRooms.SendRequest(Reseption.RcClient.Instance.Rc, Responce_RefrashServersList);
        }

        public void ShowPasswordDlg(Action<string> onOk)
        {
            m_onPasswordOk = onOk;
            m_enterPasswordDlg.gameObject.SetActive(true);
            m_gameListLocker.gameObject.SetActive(true);
        }

        public void OnJoinGameFauled()
        {
            m_gameListLocker.gameObject.SetActive(false);
        }

        private void Responce_RefrashServersList(IOperationHandler handler, EOpRet ret)
        {
            // Destroy is deferred to the end of the frame, so childCount and the indices stay
            // stable during this loop; old rows go even when the request failed.
            for (int i = 0; i < m_gameList.childCount; ++i)
            {
                Destroy(m_gameList.GetChild(i).gameObject);
            }

            if (ret != EOpRet.Ok)
            {
                m_gameListLocker.gameObject.SetActive(false);
                return;
            }

            Cl2Rc_GetOpenGameRooms.Response resp = handler.GetResponse() as Cl2Rc_GetOpenGameRooms.Response;

            foreach (var r in resp.m_rooms)
            {
                GameListItem item = Instantiate<GameListItem>(m_gameListItemPref);
                item.m_lockIcon.gameObject.SetActive(r.m_isPrivate);
                item.m_gameName.text = r.m_name;
                item.m_mapName.text = r.m_map;
                item.m_ping.text =  GetServerPing(r.m_region).ToString();
                item.m_playersCount.text = r.m_player.ToString() + "/" + r.m_maxPlayer.ToString();
                item.transform.SetParent(m_gameList, false);
                // The region's ping is used as the row's sibling index, its position among the
                // list's children; a region with no known ping gives 999.
                item.transform.SetSiblingIndex(GetServerPing(r.m_region));
                item.Init(r.m_guid, this, r.m_isPrivate);
            }

            m_gameListLocker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Finds the ping measured for a region by matching its name in the client's game server
        /// list; returns 999 when no server has that name.
        /// </summary>
        private int GetServerPing(string serverName)
        {
            foreach(var v in Reseption.RcClient.Instance.Rc.GameServers)
            {
                if(v.name == serverName)
                    return v.ping;
            }
            return 999;
        }

        private void Responce_GetGameServersList(IOperationHandler handler, EOpRet ret)
        {
            if (ret != EOpRet.Ok)
            {
                m_gameListLocker.gameObject.SetActive(false);
                return;
            }

            // Region options are rebuilt from the client's game server list on every response, so
            // earlier entries don't pile up.
            m_cgRegion.ClearOptions();

            var serverNames = new List<string>();

            foreach (var v in Reseption.RcClient.Instance.Rc.GameServers)
            {
                serverNames.Add(v.name);
            }

            m_cgRegion.AddOptions(serverNames);

            // The room request is left to the ping collection coroutine, which gets
            // RefrashGamesList as its callback.
            StartCoroutine(Lobby.CollectServersPing(this, RefrashGamesList));
        }

        public void OnPressRefrashList()
        {
            // Refresh repeats the full opening sequence, server list and ping pass included, not
            // just the room request; rows are cleared up front.
            m_gameListLocker.gameObject.SetActive(true);
            for (int i = 0; i < m_gameList.childCount; ++i)
            {
                Destroy(m_gameList.GetChild(i).gameObject);
            }
            Cl2Rc_GetGameServersList.SendRequest(Reseption.RcClient.Instance.Rc, Responce_GetGameServersList);
        }

        public  void OnPressCreateNewGame()
        {
            GameObject lobbyGO = new GameObject("TMP_Lobby");
            m_lobby            = lobbyGO.AddComponent<Lobby>();
            m_lobby.FromCustomGame = true;

            m_selectGamePage.gameObject.SetActive(false);
            m_createGamePage.gameObject.SetActive(true);
        }

        public void OnPressExit()
        {
            if (m_lobby != null)
            {
                Destroy(m_lobby.gameObject);
            }
            m_lobby = null;
            this.gameObject.SetActive(false);
        }

        public void OnPressBack2GameList()
        {
            if (m_lobby != null)
            {
                Destroy(m_lobby.gameObject);
            }
            m_lobby = null;
            m_selectGamePage.gameObject.SetActive(true);
            m_createGamePage.gameObject.SetActive(false);
        }

        public void OnPressCreateGame()
        {

            // Creating a room costs 10 money: with less the press is ignored, otherwise 10 is
            // taken from the local balance before the request goes out.
            if (Reseption.RcClient.Instance.Rc.Money < 10)
                return;

            Reseption.RcClient.Instance.Rc.Money -= 10;

            m_dlgLocker.gameObject.SetActive(true);

            int playersCount = 10;
            // The player cap is parsed from the selected option's label, e.g. an option "8" gives
            // 8.
            int.TryParse(m_cgMaxPlayers.options[m_cgMaxPlayers.value].text, out playersCount);

            // The password is sent only while the private toggle is on; a public game sends an
            // empty string whatever the field holds.
            Cl2Rc_CreateCustomGame.SendRequest(
                Reseption.RcClient.Instance.Rc, 
                Core.LocalStorage.Instance.m_selectedMech,
                playersCount,
                m_cgRegion.options[m_cgRegion.value].text,
                m_cgIsPrivateGame.isOn ? m_cgPassword.text : string.Empty,
                Responce_Cl2Rc_CreateCustomGame);
        }

        private void Responce_Cl2Rc_CreateCustomGame(IOperationHandler handler, EOpRet opRet)
        {
            // Only a failure unlocks the dialog; on success the overlay stays up.
            if(opRet != EOpRet.Ok)
            {
                m_dlgLocker.gameObject.SetActive(false);
            }
        }

        public void OnPressTogglePrivateGame()
        {
            // Keeps the password field editable only while the private toggle is on.
            m_cgPassword.interactable = m_cgIsPrivateGame.isOn;
        }
    }
}
