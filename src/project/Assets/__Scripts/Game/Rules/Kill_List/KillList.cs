/*
 * Shows a kill feed. For each kill event from the game it creates a cell under this object with
 * rich text, showing an enlarged "You" when the killer matches the local user name, and passes the
 * other names through LocalizeString. Each cell is destroyed after 2.5 seconds, and the handler is
 * removed in OnDestroy.
 */
using UnityEngine;
using Assets.MMO;
using Reseption;

namespace UI
{
	public class KillList : MonoBehaviour
	{
		public KillListElement m_cellPref;

        // Use this for initialization
		void Start ()
		{
            Core.Game.Instance.GameRules_OnKill += OnKill;
		}

        void OnDestroy()
        {
            Core.Game.Instance.GameRules_OnKill -= OnKill;
        }

        void OnKill(string killer, string target)
        {
            var cell = Instantiate(m_cellPref);
            cell.transform.SetParent(transform, false);

            if (killer == RcClient.Instance.Rc.UserName)
            {
                cell.m_target.text = "<size=40>You</size> <color=red> kills "+ Core.Game.Instance.LocalizeString(target) + "</color>";
            }
            else
            {
                cell.m_target.text = Core.Game.Instance.LocalizeString(killer) + "<color=red> kills "+ Core.Game.Instance.LocalizeString(target) + "</color>";
            }

            EntryPoint.AppEntry.DestroyGameObject(cell.gameObject, 2.5f);
        }
        

    }
}
