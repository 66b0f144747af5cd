/*
 * When its Button is clicked, closes the owning EmojiDlg, sends the emoji name to the server,
 * locks the dialog and logs a custom UseEmoji analytics event carrying that name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Button))]
    public class EmojiItemView : MonoBehaviour
    {
        public string m_name;
        public Image m_emoji;

        public EmojiDlg Owner { get; set; }
        public string Emoji { get { return m_name; } }
        // Use this for initialization
        void Start()
        {
            Button button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            // Owner has to be set before the first click because all three dialog calls go through
            // it.
            Owner.CloseDlg();

            MMO.Client.Unity.Operations.Cl2Sv_SendEmojiMessage.SendRequest(Core.Game.Instance.NetGame, Emoji);

            Owner.Lock();

            Fabric.Answers.Answers.LogCustom("UseEmoji", new Dictionary<string, object> {
                    { "name", Emoji },                     
            });
        }
    }
}
