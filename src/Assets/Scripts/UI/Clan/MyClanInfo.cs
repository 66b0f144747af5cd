/*
 * Fills the my-clan page. On enable it requests the clan info; on success it rebuilds the member
 * list and writes the clan name, a fixed level, the score and the leader's name into m_info.
 * Leaving sends a kick for the player's own account and closes the whole clan window without
 * waiting for a response.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace UI.Clan
{
    public class MyClanInfo : MonoBehaviour
    {
        public Text m_info;
        public MembersList m_members;
        public ClanDlg m_parent;

        void OnEnable()
        {
            Cl2Rc_GetClanInfo.SendRequest(Reseption.RcClient.Instance.Rc, Reseption.RcClient.Instance.Rc.ClanId, 
                Responce_GetClanInfo);
        }

        void Responce_GetClanInfo(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
        {
            if (retCode != MMO.Common.EOpRet.ESuccess)
                return;

            m_members.UpdateList();

            string leaderName = string.Empty;
            // leaderName stays empty if no member's id matches m_leaderId.
            foreach (Cl2Rc_GetClanInfo.MemberInfo info in Reseption.RcClient.Instance.Rc.ClanInfo.m_members)
            {
                if (info.m_id == Reseption.RcClient.Instance.Rc.ClanInfo.m_leaderId)
                    leaderName = info.m_name;
            }

            m_info.text = Reseption.RcClient.Instance.Rc.ClanInfo.m_name + "    Level: 1\nRespect: " +
                Reseption.RcClient.Instance.Rc.ClanInfo.m_score.ToString() +
                "\nLeader: " + leaderName;
        }

        public void OnPressLeave()
        {
            Cl2Rc_KickFromClan.SendRequest(Reseption.RcClient.Instance.Rc, Reseption.RcClient.Instance.Rc.AccountId, Reseption.RcClient.Instance.Rc.ClanId);
            m_parent.gameObject.SetActive(false);
        }
    }
}
