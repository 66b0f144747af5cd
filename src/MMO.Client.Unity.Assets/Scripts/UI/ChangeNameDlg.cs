/*
 * Lets the player pick a new character name. A local check runs first; if it passes, the buttons
 * are hidden, the input is locked, a waiting marker appears and the name is sent to the server.
 * The response handler resets the dialog through OnEnable. On success it stores the name on the
 * client and tells the owning screen to refresh and close the dialog; otherwise it shows the
 * matching error text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace UI
{
    public class ChangeNameDlg : MonoBehaviour
    {
        public Text m_errorInvalidName;
        public Text m_errorInvalidSym;
        public Text m_errorMinSym;
        public InputField m_input;
        public Button m_buttonOk;
        public Button m_buttonCancel;
        public Transform m_waiting;
        public SelectCharacterScreen m_owner;
        public Transform m_noPriceText;
        public Transform m_buyMoneyDlg;

        private string m_name;

        public void OnPressOk()
		{
            // Any local failure, including an empty or over-long name, shows the invalid-symbol
            // message.
            if (PreprocessText(m_input.text))
            {
                m_buttonOk.gameObject.SetActive(false);
                m_buttonCancel.gameObject.SetActive(false);
                m_input.interactable = false;
                m_waiting.gameObject.SetActive(true);

                // The sent name is kept for the success branch, which copies it into the client's
                // UserName.
                m_name = m_input.text;

                Cl2Rc_TryChangeName.SendRequest(Reseption.RcClient.Instance.Rc, m_input.text, OnTryChangeNameResult);
            }
            else
            {
                m_errorInvalidName.gameObject.SetActive(false);
                m_errorInvalidSym.gameObject.SetActive(true);
            }
        }

        void OnTryChangeNameResult(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet opRet)
        {
            // Resetting first restores the input and buttons for every outcome, and the cases
            // below only choose which error text to show.
            this.OnEnable();

            Cl2Rc_TryChangeName.Handler h = handler as Cl2Rc_TryChangeName.Handler;
            switch (h.Response.m_iErrorCode)
            {
                case Cl2Rc_TryChangeName.Response.ERR_OK:
                    {
                        Reseption.RcClient.Instance.Rc.UserName = m_name;
                        m_owner.OnChangePlayerName();
                        m_owner.OnCloseChangeNameDlg();
                    }
                    break;

                case Cl2Rc_TryChangeName.Response.ERR_INVALID_SYMBOL:
                    {
                        m_errorInvalidName.gameObject.SetActive(false);
                        m_errorInvalidSym.gameObject.SetActive(true);
                    }
                    break;

                case Cl2Rc_TryChangeName.Response.ERR_NAME_USED:
                    {
                        m_errorInvalidName.gameObject.SetActive(true);
                        m_errorInvalidSym.gameObject.SetActive(false);
                    }
                    break;

                // Other codes leave the reset dialog with no error shown.
                default:
                    break;
            }
        }

        /// <summary>
        /// Accepts 1 to 12 characters that include none of the listed punctuation. For example,
        /// 'Bob.Smith' fails on the period, and a 13-character name fails on length.
        /// </summary>
        bool PreprocessText(string strName)
        {
            if (strName == String.Empty)
                return false;

            if (strName.Length > 12)
                return false;

            for (int i = 0; i < strName.Length; i++)
            {
                switch (strName[i])
                {
                    case '\'':
                        return false;

                    case '\0':
                        return false;

                    case '\\':
                        return false;

                    case '/':
                        return false;

                    case '\"':
                        return false;

                    case '`':
                        return false;

                    case ',':
                        return false;

                    case '.':
                        return false;

                    case '|':
                        return false;
                }
            }

            return true;
        }

        void OnEnable()
        {
            // Restores the initial state: input and both buttons visible, error texts and waiting
            // marker hidden.
            m_noPriceText.gameObject.SetActive(true);
            m_errorInvalidName.gameObject.SetActive(false);
            m_errorInvalidSym.gameObject.SetActive(false);
            m_input.gameObject.SetActive(true);
            m_buttonOk.gameObject.SetActive(true);
            m_buttonCancel.gameObject.SetActive(true);
            m_waiting.gameObject.SetActive(false);
            m_input.interactable = true;
        }
    }
}
