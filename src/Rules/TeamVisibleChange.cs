/*
 * Shows or hides its object when the local player's team changes by comparing that team with
 * m_iTeamId. The enemy flag is checked before the friend flag, and with neither flag set the
 * object is left as it is.
 */
using System.Collections;
using UnityEngine;

namespace Rules
{
    public class TeamVisibleChange : MonoBehaviour
    {
        public int m_iTeamId;
	    public bool m_bVisibleIfFriend;
	    public bool m_bVisibleIfEnamy;

        IEnumerator Start()
        {
            while(true)
            {
                // Waits one frame at a time until a rules object exists, then subscribes to team
                // changes once.
                while (Core.Game.Instance.Rules == null)
                    yield return null;
                Core.Game.Instance.Rules.onChangeLocalPlayerTeam += OnChangeLocalPlayerTeam;
                break; 
            }
            
        }

        public void OnDestroy()
        {
	        if( Core.Game.Instance.Rules != null)
            		Core.Game.Instance.Rules.onChangeLocalPlayerTeam -= OnChangeLocalPlayerTeam;
        }

        private void OnChangeLocalPlayerTeam()
        {
	        if (m_bVisibleIfEnamy)
		        gameObject.SetActive(Core.Game.Instance.Rules.LocalPlayer.Item.Team!=m_iTeamId);
			else if(m_bVisibleIfFriend)
		        gameObject.SetActive(Core.Game.Instance.Rules.LocalPlayer.Item.Team==m_iTeamId);
        }
    }
}
