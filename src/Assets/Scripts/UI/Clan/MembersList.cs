/*
 * Rebuilds the member rows from the cached clan info. Old rows are destroyed, then each member
 * gets a row with its id, name and local last-online time, plus a kick button shown only to the
 * clan leader.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace UI.Clan
{
    public class MembersList : MonoBehaviour
    {
        public MembersListItem m_memListPref;

        public void UpdateList()
        {
            // Destroy is deferred to the end of the frame, so childCount stays fixed during this
            // loop.
            for (int i = 0; i < transform.childCount; ++i)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            int row = 0;
            foreach (Cl2Rc_GetClanInfo.MemberInfo info in Reseption.RcClient.Instance.Rc.ClanInfo.m_members)
            {
                ++row;

                MembersListItem item = Instantiate(m_memListPref, transform);
                item.Id = info.m_id;
                item.Parent = this;
                item.m_name.text = info.m_name;
                item.m_online.text = info.m_onlineUtf.ToLocalTime().ToString();
                
                if (Reseption.RcClient.Instance.Rc.AccountId == Reseption.RcClient.Instance.Rc.ClanInfo.m_leaderId)
                    item.m_kick.gameObject.SetActive(true);
                else
                    item.m_kick.gameObject.SetActive(false);

                Image img = item.GetComponent<Image>();
                // Rows alternate opacity: row 1 gets 0.7 and row 2 gets 0.4.
                img.color = new Color(img.color.r, img.color.g, img.color.b, row%2 == 0 ? 0.4f : 0.7f);
            }
        }
    }
}
