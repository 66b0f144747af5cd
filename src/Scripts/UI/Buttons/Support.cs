/*
 * When the required Button is clicked, opens the device mail client with a prefilled support
 * email. The listener is added in Start and removed in OnDestroy. The body is m_strBody followed
 * by the app log, the device model and the OS.
 */
using EntryPoint;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class Support : MonoBehaviour
    {


        public readonly string Mail = "support@mail.example";

        public string m_strSubject;
        public string m_strBody;
        void Start()
        {
            Button button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
        }

        void OnDestroy()
        {
            Button button = GetComponent<Button>();
            button.onClick.RemoveListener(OnClick);
        }

        void OnClick()
        {

            string subject = MyEscapeURL(m_strSubject);
            string body = MyEscapeURL(m_strBody + "\n" + AppEntry.Instance.Log+" FROM:" +SystemInfo.deviceModel+" "+SystemInfo.operatingSystem + "\n What happened?: ");
            Application.OpenURL("mailto:" + Mail + "?subject=" + subject + "&body=" + body);
        }

        string MyEscapeURL(string url)
        {
            // EscapeURL writes spaces as "+", which a mailto URI does not read as a space, so each
            // one is rewritten to %20.
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

    }
}
