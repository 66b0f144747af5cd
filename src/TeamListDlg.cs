/*
 * Scoreboard dialog for a match. It creates a list row for each connecting player that is not a
 * server AI user and gives the row both team containers. Show fades the dialog in or out and shows
 * the enemy-team panel only when the rules have an enemy team. It also re-places every row it
 * contains under the right team.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MMO.Client.Unity;
using Core.Events;
using Rules;
using MMO.Client.Unity.Items;
using MMO.Common.NetData;

namespace UI
{
 
	public class TeamListDlg : MonoBehaviour 
	{
		public CanvasGroup m_group;
		public RectTransform m_myTeamList;
		public RectTransform m_enamyTeamList;
		public InGameTeamListElement m_elementPref;
		public RectTransform  m_enamyTeam;
		
		void Start () 
		{
			Core.Game.Instance.OnConnectPlayer += OnConnectPlayer;
		}
		
		void OnDestroy()
		{
			Core.Game.Instance.OnConnectPlayer -= OnConnectPlayer;
		}

		/// <summary>
		/// Rows are created without a parent; Init places each one under a team list.
		/// </summary>
		public void OnConnectPlayer(MMO.Client.Unity.Item item)
		{
			if (item.IsServerAiUser)
				return;

			var element = Instantiate(m_elementPref);
			element.Init(item, m_myTeamList, m_enamyTeamList);
		}

		/// <summary>
		/// Showing activates the object first so the fade coroutine can run, while hiding leaves it
		/// active until the fade ends. StopAllCoroutines cancels a fade still in progress, so two
		/// fades never change alpha at once.
		/// </summary>
		public void Show(bool bShow)
		{
			if(bShow)
			{
				gameObject.SetActive(true);
			}

			m_enamyTeam.gameObject.SetActive(Core.Game.Instance.Rules.HaveEnamyTeam);

			StopAllCoroutines();
			StartCoroutine(AnimateShow(bShow));

			var listItems = transform.GetComponentsInChildren<InGameTeamListElement>();
			foreach(var li in listItems)
			{
				li.OnLocalPlayerChangeTeam();
			}
		}

		/// <summary>
		/// Steps alpha by 0.1 every 0.05 s. A fade-in stops at 0.9 and snaps to 1, and a fade-out
		/// stops at 0.1 and then deactivates the dialog.
		/// </summary>
		private IEnumerator AnimateShow(bool bShow)
		{
			while(true)
			{
				yield return new WaitForSeconds(0.05f);

				if(bShow)
				{
					m_group.alpha +=0.1f;

					if(m_group.alpha >= 0.9f)
					{
						break;
					}
				}
				else
				{
					m_group.alpha -= 0.1f;
					
					if(m_group.alpha <= 0.1f)
					{
						break;
					}
				}
			}

			if(bShow)
			{
				m_group.alpha = 1.0f;
			}
			else
			{
				this.gameObject.SetActive(false);
			}
		}
	}
}
