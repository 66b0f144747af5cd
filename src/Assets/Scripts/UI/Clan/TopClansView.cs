/*
 * Requests the top clans each time the view is enabled. On success it replaces its rows with one
 * per cached entry, showing rank, name, member count and score.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace UI.Clan
{
    public class TopClansView : MonoBehaviour
    {
        public TopClansViewItem m_listItem;

		void OnEnable()
		{
            Cl2Rc_GetTopClans.SendRequest(Reseption.RcClient.Instance.Rc, Responce_GetTopClans);
        }

        void Responce_GetTopClans(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
        {
            // On failure the old rows are kept as they were.
            if (retCode != MMO.Common.EOpRet.ESuccess)
                return;

            for (int i = 0; i < transform.childCount; ++i)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            // place counts from 1 in list order, so the first entry shows 1 with opacity 0.7 and
            // the second shows 2 with 0.4.
            int place = 0;
            foreach (Cl2Rc_GetTopClans.CashItem item in Reseption.RcClient.Instance.Rc.TopClans)
            {
                ++place;

                var clanItem = Instantiate(m_listItem, transform);
                clanItem.m_position.text = place.ToString();
                clanItem.m_name.text = item.m_name;
                clanItem.m_mambers.text = item.m_members.ToString();
                clanItem.m_respect.text = item.m_score.ToString();

                Image img = clanItem.GetComponent<Image>();
                img.color = new Color(img.color.r, img.color.g, img.color.b, place%2 == 0 ? 0.4f : 0.7f);
            }
        }
    }
}
