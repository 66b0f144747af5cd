/*
 * Holds one member row. Pressing kick disables the button and sends a kick for this row's Id;
 * then, whatever the result, it requests fresh clan info and has the parent list rebuild all rows.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Common.Operations;
using MMO.Client.Unity.Operations;

namespace UI.Clan
{
    public class MembersListItem : MonoBehaviour
    {
        public Text m_name;
        public Text m_online;
        public Button m_kick;
        public int Id { set; get; }
        public MembersList Parent { set; get; }

        public void OnPressKick()
        {
            m_kick.interactable = false;

            Cl2Rc_KickFromClan.SendRequest(Reseption.RcClient.Instance.Rc, Id, Reseption.RcClient.Instance.Rc.ClanId,
                Responce_KickFromClan);
        }

        void Responce_KickFromClan(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
        {
            // The retCode is not checked, so the list is refreshed even when the kick did not
            // succeed.
            Cl2Rc_GetClanInfo.SendRequest(Reseption.RcClient.Instance.Rc, Reseption.RcClient.Instance.Rc.ClanId,
                Responce_GetClanInfo);
        }

        void Responce_GetClanInfo(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
        {
            Parent.UpdateList();
        }
    }
}
