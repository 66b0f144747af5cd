/*
 * Represents one row of the custom game list: CustomGameDlg fills its texts and calls Init with
 * the room id, itself and the private flag. Pressing join creates a temporary Lobby, then sends
 * the join request; for private rooms it waits for the owner's password prompt to return a
 * password. A failed join hands control back to the owner so it can unlock the list.
 */
using System.Collections;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common;
using UnityEngine;
using UnityEngine.UI;


namespace UI
{
    public class GameListItem : MonoBehaviour
    {
        public Image m_lockIcon;

        public Text m_gameName;
        public Text m_mapName;
        public Text m_playersCount;
        public Text m_ping;

        private string m_gameId;
        private Lobby m_lobby;
        private bool m_locked;
        private CustomGameDlg m_owner;

        public void Init(string gameId, CustomGameDlg owner, bool lockedGame)
        {
            m_gameId = gameId;
            m_locked = lockedGame;
            m_owner  = owner;
        }

        public void OnPressJoin()
        {
            // The Lobby is created on the first press only and reused by later presses on the same
            // row.
            if(m_lobby == null)
            {
                GameObject lobbyGO = new GameObject("TMP_Lobby");
                m_lobby = lobbyGO.AddComponent<Lobby>();
                m_lobby.FromCustomGame = true;
            }


            if (m_locked)
            {
                // The owner's prompt locks the list and calls back with the typed password; the
                // request then runs on this row's coroutine.
                m_owner.ShowPasswordDlg((string passw) => { StartCoroutine(SendRequest(passw)); });                
            }
            else
            {
                m_owner.m_gameListLocker.gameObject.SetActive(true);
                StartCoroutine(SendRequest(string.Empty));
            }
        }

        private IEnumerator SendRequest(string password="")
        {
            // Waits two frames before sending the join request.
            yield return null;
            yield return null;
            Cl2Rc_JoinToCustomGame.SendRequest(Reseption.RcClient.Instance.Rc, m_gameId, password, Responce_Cl2Rc_JoinToCustomGame );
        }

        private void Responce_Cl2Rc_JoinToCustomGame(IOperationHandler handler, EOpRet ret)
        {
            if (ret != EOpRet.Ok)
            {
                // Only failure is handled here; the owner hides the list overlay.
                m_owner.OnJoinGameFauled();
            }
        }
    }
}
