/*
 * Sends a create-clan request with the entered name and short name, then shows the outcome.
 * Pressing create greys out and locks the form and shows the waiter. The response callback undoes
 * that first, then either closes the dialog on success or writes the message for the returned
 * error code into m_err.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace UI.Clan
{
    public class CreateClanDlg : MonoBehaviour
    {
        public InputField m_clanName;
        public InputField m_clanShortName;
        public CanvasGroup m_group;
        public Text m_err;
        public Transform m_waiter;

        void Start()
        {

        }

        public void OnPressCreateClan()
        {
            // The form stays locked until the response arrives, so the create button cannot be
            // pressed again during the round trip.
            m_group.interactable = false;
            m_group.alpha = 0.5f;
            m_waiter.gameObject.SetActive(true);

            Cl2Rc_TryCreateClan.SendRequest(Reseption.RcClient.Instance.Rc, m_clanName.text, m_clanShortName.text, 
                Responce_TryCreateClan);
        }

        void Responce_TryCreateClan(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
        {
            // Unlocking comes before the return-code check, so the form is usable again even after
            // a timeout.
            m_group.interactable = true;
            m_group.alpha = 1.0f;
            m_waiter.gameObject.SetActive(false);

            // On a timeout no response is read, and the form stays open with its previous error
            // text.
            if (retCode != MMO.Common.EOpRet.EOpTimedOutException)
            {
                Cl2Rc_TryCreateClan.Response resp = handler.GetResponse() as Cl2Rc_TryCreateClan.Response;

                if (resp.m_retCode == Cl2Rc_TryCreateClan.Responses.ERR_OK)
                {
                    // Success closes the dialog through the same path as the cancel button.
                    OnPressCancel();
                }
                else if (resp.m_retCode == Cl2Rc_TryCreateClan.Responses.ERR_INVALID_SYM_NAME)
                {
                    m_err.text = "Invalid symbol in NAME!";
                }
                else if (resp.m_retCode == Cl2Rc_TryCreateClan.Responses.ERR_NAME_USED)
                {
                    m_err.text = "A clan with that NAME already exists!";
                }
                else if (resp.m_retCode == Cl2Rc_TryCreateClan.Responses.ERR_INVALID_SYM_SHORTNAME)
                {
                    m_err.text = "Invalid symbol in SHORT NAME!";
                }
                else if (resp.m_retCode == Cl2Rc_TryCreateClan.Responses.ERR_SHORTNAME_USED)
                {
                    m_err.text = "A clan with that SHORT NAME already exists!";
                }
                else if (resp.m_retCode == Cl2Rc_TryCreateClan.Responses.ERR_NOT_FREE_ROOM)
                {
                    m_err.text = "You Not VIP!";
                }
                else if (resp.m_retCode == Cl2Rc_TryCreateClan.Responses.ERR_UNKNOWN)
                {
                    m_err.text = "Unknown error!:( Relogin or try later.";
                }
            }
        }

        public void OnPressCancel()
        {
            gameObject.SetActive(false);
        }
    }
}
