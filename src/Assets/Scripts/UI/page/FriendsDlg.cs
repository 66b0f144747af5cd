/*
 * Shows a friends counter rebuilt every frame from the client's friend list, shows an
 * unread-message marker, and toggles the friends list view.
 */
using MMO.Client.Unity.Reseption;
using UnityEngine;
using UnityEngine.UI;


namespace UI
{
    public class FriendsDlg : MonoBehaviour
    {
        public Text m_onlineStatus;
        public Transform  m_listView;
        public Transform  m_unreadableMessage;

        public void OnPressOpenList()
        {
            // Toggles from the hierarchy state, so if a parent is inactive the list is switched on
            // rather than off.
            m_listView.gameObject.SetActive(!m_listView.gameObject.activeInHierarchy);
        }


        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

            m_onlineStatus.text = "Friends online: ";
            int onlineCount = 0;
            // Counts friends flagged online, giving text such as "Friends online: 2/5".
            foreach (var v in Reseption.RcClient.Instance.Rc.Friends)
            {
                if(v.online)
                    ++onlineCount;
            }
            m_onlineStatus.text += onlineCount.ToString()+ "/" + Reseption.RcClient.Instance.Rc.Friends.Count.ToString();

            // The marker is visible whenever at least one message is unread.
            m_unreadableMessage.gameObject.SetActive(Reseption.RcClient.Instance.Rc.NotReadedMessages.Count > 0);

        }
    }
}
