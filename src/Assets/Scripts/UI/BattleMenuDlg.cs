/*
 * Runs the in-battle pause menu: it opens an options dialog under the owning canvas and hides
 * itself on OK. On exit it dumps battle stats, loads the Start scene and disconnects both the
 * reception client and the network game.
 */
using MMO.Client.Unity;
using Core;
using UI.Battle;
using UnityEngine;

namespace UI
{
	public class BattleMenuDlg : MonoBehaviour
	{
		public Transform	m_optionsDlgPref;
		public Canvas		m_owner;

		static int				s_BattlesStartCount = 0;

		public BattleUi	BattleUi{ get; set; }


		public void		OnShowOptionsDlg()
		{
			var optionsDlg =  Instantiate( m_optionsDlgPref );

			// Passing false keeps the prefab's local layout instead of its world position.
			optionsDlg.SetParent( m_owner.transform, false );
		}

		public void		OnPressOk()
		{
			gameObject.SetActive( false );
		}

		public void		OnPressExitGame()
		{
			BattleUi.DumpStats();
			++s_BattlesStartCount;
			Application.LoadLevel( "Start" );
			Reseption.RcClient.Instance.Disconnect();
			Game.Instance.NetGame.SetDisconnected( ExitGames.Client.Photon.StatusCode.Disconnect );
			
		}
	}
}
