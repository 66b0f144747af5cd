/*
 * Shows one server question at a time. Show stores the question's guid, and OK or Cancel sends
 * that guid with true or false. The dialog then shows the next question from Rc.Tasks, and it
 * hides itself once the list is empty.
 */
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common.NetData;
using MMO.Common.Operations;
using Reseption;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ServerQuestionMessage : MonoBehaviour
    {
        public Text m_message;
        string m_guid;

        public void Show(string text, string guid)
        {
            m_message.text = text;
            m_guid = guid;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The answer is sent before the next task replaces m_guid. The next task is also taken off
        /// the list, so no question is shown twice.
        /// </summary>
        public void OnPressOk()
        {
            Cl2Rc_ServerQuestionResult.SendRequest(RcClient.Instance.Rc, m_guid, true, null);

            if (RcClient.Instance.Rc.Tasks != null && RcClient.Instance.Rc.Tasks.Count > 0)
            {
                var task = RcClient.Instance.Rc.Tasks[0];
                RcClient.Instance.Rc.Tasks.Remove(task);
                Show(task.m_text, task.m_guid);
                return;
            }

            gameObject.SetActive(false);
        }

        public void OnPressCancel()
        {
            Cl2Rc_ServerQuestionResult.SendRequest(RcClient.Instance.Rc, m_guid, false, null);

            if (RcClient.Instance.Rc.Tasks != null && RcClient.Instance.Rc.Tasks.Count > 0)
            {
                var task = RcClient.Instance.Rc.Tasks[0];
                RcClient.Instance.Rc.Tasks.Remove(task);
                Show(task.m_text, task.m_guid);
                return;
            }

            gameObject.SetActive(false);
        }
    }
} // namepsace UI
