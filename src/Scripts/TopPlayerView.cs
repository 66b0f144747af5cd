/*
 * Shows a leaderboard: a top-five list, plus the local player's row with the rows just above and
 * below it, all read from RcClient.Instance.Rc.Top5Info. OnEnable asks for fresh data when there
 * is none or it is older than 180 seconds. Start subscribes UpdateStats so that rows are redrawn
 * whenever data arrives. UpdateStats resets every row to "-", fills the entries whose xp is above
 * zero, and fades the panel in.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using MMO.Client.Unity.Reseption;
using MMO.Common.NetData;
using Reseption;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TopPlayerView : MonoBehaviour
    {
        public CanvasGroup m_content;
        public TopPlayerViewItem[] m_itemsTop5;
        public TopPlayerViewItem[] m_itemsMyPos;

        // Use this for initialization
        void Start()
        {
            // The panel starts invisible and becomes visible only after UpdateStats has data to
            // show.
            m_content.alpha = 0.0f;
            RcClient.Instance.Rc.Top5Info.onUpdateData += UpdateStats;
        }

        void OnDestroy()
        {
            RcClient.Instance.Rc.Top5Info.onUpdateData -= UpdateStats;
        }

        void OnEnable()
        {
            // Without data nothing is drawn now; UpdateStats runs when the onUpdateData event
            // fires.
            if (!RcClient.Instance.Rc.Top5Info.Inited)
            {
                RcClient.Instance.Rc.Top5Info.TryUpdateData(RcClient.Instance.Rc);
            }
            else
            {
                // Cached data is drawn at once even when it is stale. The refresh requested for
                // data older than 180 s redraws it through the event later.
                float absTime = Time.time - RcClient.Instance.Rc.Top5Info.DataTime;
                if (absTime > 180)
                {
                    RcClient.Instance.Rc.Top5Info.TryUpdateData(RcClient.Instance.Rc);
                }
                UpdateStats();
            }
        }

        void UpdateStats()
        {
            if (!RcClient.Instance.Rc.Top5Info.Inited)
                return;

            // Every row is reset first, so rows without data show "-" instead of older values.
            foreach (var item in m_itemsMyPos)
            {
                item.m_name.text = "-";
                item.m_position.text = "-";
                item.m_xp.text = "-";
            }
            foreach (var item in m_itemsTop5)
            {
                item.m_name.text = "-";
                item.m_position.text = "-";
                item.m_xp.text = "-";
            }

            // An xp of zero means the entry is absent. m_itemsMyPos needs three items: the row
            // above at 0, the player at 1, the row below at 2.
            if (RcClient.Instance.Rc.Top5Info.MyPos.xp > 0)
            {
                //Если позиция не самая первая, то положение над нами выполняем
                if (RcClient.Instance.Rc.Top5Info.RelativeTop.xp > 0)
                {
                    m_itemsMyPos[0].m_position.text = RcClient.Instance.Rc.Top5Info.RelativeTop.pos.ToString();
                    m_itemsMyPos[0].m_name.text = Game.Instance.LocalizeString(RcClient.Instance.Rc.Top5Info.RelativeTop.name);
                    m_itemsMyPos[0].m_xp.text = RcClient.Instance.Rc.Top5Info.RelativeTop.xp.ToString();
                }

                m_itemsMyPos[1].m_position.text = RcClient.Instance.Rc.Top5Info.MyPos.pos.ToString();
                m_itemsMyPos[1].m_name.text = Game.Instance.LocalizeString(RcClient.Instance.Rc.Top5Info.MyPos.name);
                m_itemsMyPos[1].m_xp.text = RcClient.Instance.Rc.Top5Info.MyPos.xp.ToString();

                //Если позиция не самая последняя, то положение ниже нас выполняем
                if (RcClient.Instance.Rc.Top5Info.RelativeBottom.xp > 0)
                {
                    m_itemsMyPos[2].m_position.text = RcClient.Instance.Rc.Top5Info.RelativeBottom.pos.ToString();
                    m_itemsMyPos[2].m_name.text = Game.Instance.LocalizeString(RcClient.Instance.Rc.Top5Info.RelativeBottom.name);
                    m_itemsMyPos[2].m_xp.text = RcClient.Instance.Rc.Top5Info.RelativeBottom.xp.ToString();
                }
            }

            //Загружаем тор 5
            for (int i = 0; i < RcClient.Instance.Rc.Top5Info.Top5.Length; ++i)
            {
                // Rows are filled by index up to Top5.Length, so m_itemsTop5 must hold at least
                // that many items. Null or zero-xp entries stay as "-".
                if (RcClient.Instance.Rc.Top5Info.Top5[i] != null && RcClient.Instance.Rc.Top5Info.Top5[i].xp > 0)
                {
                    m_itemsTop5[i].m_name.text = Game.Instance.LocalizeString(RcClient.Instance.Rc.Top5Info.Top5[i].name);
                    m_itemsTop5[i].m_position.text = RcClient.Instance.Rc.Top5Info.Top5[i].pos.ToString();
                    m_itemsTop5[i].m_xp.text = RcClient.Instance.Rc.Top5Info.Top5[i].xp.ToString();
                }
            }

            // A coroutine cannot start on an inactive object, so in that case the panel is made
            // fully visible at once.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(AnimateShow());
            }
            else
            {
                m_content.alpha = 1.0f;
            }
        }

        /// <summary>
        /// Raises alpha by 0.02 every 0.02 s from its current value, about one second from 0. It
        /// stops once the value passes 1.
        /// </summary>
        IEnumerator AnimateShow()
        {
            float curr = m_content.alpha;
            while (true)
            {
                yield return new WaitForSeconds(0.02f);
                curr += 0.02f;

                m_content.alpha = curr;
                if (curr > 1.0f)
                    break;
            }
        }
    }
}
