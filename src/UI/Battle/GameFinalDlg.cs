/*
 * Result dialog shown at the end of a match. Init fills its texts from a PlayerGameResult. Share
 * captures the screen into a texture once rendering is done and passes it to a share utility. Exit
 * loads the MechAngar scene, shows an ad and ends the game.
 */
using System.Collections;
using System.Collections.Generic;
using MMO.Common.NetData;
using Allevik;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle
{
    public class GameFinalDlg : MonoBehaviour
    {


        public Text m_playerName;
        public Text m_message;
        public Text m_rank;
        public Text m_rankBig;
        public Text m_kills;
        public Text m_addGolds;
        public Text m_addMoney;
        public Text m_addXp;

        private bool m_shareActive;

        public void Init(PlayerGameResult result)
        {
            m_playerName.text = RcClient.Instance.Rc.UserName;
            // The place is shown with a leading "#", so 3 becomes "#3". Only place 1 replaces the
            // default message.
            m_rank.text = "#"+result.m_place;
            m_rankBig.text = "#" + result.m_place;
            m_kills.text = result.m_kills.ToString();
            m_addGolds.text = result.m_addGolds.ToString();
            m_addMoney.text = result.m_addMoney.ToString();
            m_addXp.text = result.m_addXp.ToString();

            m_message.text = "BETTER LUCK NEXT TIME!";
            if (result.m_place == 1)
            {
                m_message.text = "WINNER WINNER CHICKEN DINNER!";
            }
        }


        // Use this for initialization
        void Start()
        {
        }

        public void OnPressShare()
        {
            // m_shareActive blocks a second capture while one is pending; the coroutine clears it
            // when it finishes.
            if(m_shareActive)
                return;

            m_shareActive = true;
            StartCoroutine(PostScreenshot());
        }

        private IEnumerator PostScreenshot()
        {
            // ReadPixels reads the screen, so it waits for the end of the frame, when the current
            // frame has finished rendering.
            yield return new WaitForEndOfFrame();

            int width = Screen.width;
            int height = Screen.height;

            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

            tex.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            tex.Apply();

            UM_ShareUtility.ShareMedia("Unknown Royal Battle", "https://share.example/game", tex);

            Destroy(tex);

            m_shareActive = false;
        }

        public void OnPressExit()
        {
        	Application.LoadLevel("MechAngar");
        	Utils.AdsManager.Instance.Show();
            Core.Game.Instance.EndGame();
        }
    }
}
