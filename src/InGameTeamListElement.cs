/*
 * A scoreboard row for one player in a match. Init binds the row to a client item, subscribes to
 * the item's destroy, property-change and set-property events and to the rules' local-team change,
 * fills the texts, and places the row under the local team's list or the enemy list. Property
 * changes keep the name, level, deaths and kills current, and a change in kills re-sorts the
 * sibling rows. The row destroys itself when its item is destroyed or becomes a server AI user,
 * and OnDestroy removes the subscriptions.
 */
using UnityEngine;
using MMO.Common.NetData;
using MMO.Common;
using MMO.Client.Unity.Items;
using Core;
using MMO.Common.World.Rules;
using MMO.Client.Unity;
using System.Linq;

namespace UI
{
	public class InGameTeamListElement : MonoBehaviour 
	{
		public int Kills {get; private set;}
		public UnityEngine.UI.Text m_name;
		public UnityEngine.UI.Text m_kills;
		public UnityEngine.UI.Text m_death;
		public UnityEngine.UI.Text m_level;

		MMO.Client.Unity.Item m_item;
		RectTransform m_myTeamList;
		RectTransform m_enamyTeamList;

		/// <summary>
		/// Refreshes all texts from the bound item. It does nothing before Init, and it leaves the
		/// texts unchanged for items that are not AvatarItem.
		/// </summary>
		void OnEnable()
		{
			if(m_item == null)
				return; 

			AvatarItem avatar = m_item as AvatarItem;
			
			if(avatar != null)
			{
				m_name.text = Game.Instance.LocalizeString(m_item.Name);
				m_kills.text = avatar.KillsStats.ToString();
				m_death.text = avatar.DeathStats.ToString();
				m_level.text = Game.Xp2LevelName(avatar.Xp);
			}
		}

		void OnDestroy()
		{
			if(Game.Instance.Rules != null)
			{
				Game.Instance.Rules.onChangeLocalPlayerTeam -= this.OnLocalPlayerChangeTeam;
			}

			if(m_item != null)
			{
				m_item.OnDestroy -= OnItemDestroy;
				m_item.PropertyChanged -= this.OnPropChanged;
				m_item.SetProperty -= OnSetProperty;
			}
		}

		/// <summary>
		/// Item events are hooked and texts filled first. Team placement runs here only when the
		/// local player and its item exist, because OnLocalPlayerChangeTeam reads the local
		/// player's team.
		/// </summary>
		public void Init(MMO.Client.Unity.Item item, RectTransform myTeam, RectTransform enamyTeam)
		{
			m_item = item;
			m_item.OnDestroy += OnItemDestroy;
			m_item.PropertyChanged += this.OnPropChanged;
			m_item.SetProperty += OnSetProperty;
			
			m_myTeamList = myTeam;
			m_enamyTeamList = enamyTeam;

			OnEnable();

			Game.Instance.Rules.onChangeLocalPlayerTeam += this.OnLocalPlayerChangeTeam;

			if(Game.Instance.Rules.LocalPlayer != null && Game.Instance.Rules.LocalPlayer.Item != null)
			{
				OnLocalPlayerChangeTeam();
			}
		}
		
		void OnSetProperty (MMO.Client.Unity.Item item)
		{
			if(item.IsServerAiUser)
			{
				Destroy(gameObject);
			}
		}
		
		void OnPropChanged (MMO.Client.Unity.Item item, string name, object val)
		{
			if(ItemPropertiesName.Xp == name)
			{
				AvatarItem avatar = m_item as AvatarItem;
				m_level.text = Game.Xp2LevelName(avatar.Xp);
			}
			else if(ItemPropertiesName.Name == name)
			{
				m_name.text = Game.Instance.LocalizeString(m_item.Name);
			}
			else if(CTF.Property_ItemDeads == name)
			{
				AvatarItem avatar = m_item as AvatarItem;
				m_death.text = avatar.DeathStats.ToString();
			}
			else if(CTF.Property_ItemTeam == name)
			{
				OnLocalPlayerChangeTeam();
			}
			else if(CTF.Property_ItemKills == name)
			{
				AvatarItem avatar = m_item as AvatarItem;
				Kills = avatar.KillsStats;
				m_kills.text = avatar.KillsStats.ToString();
				
				int cur = 0;
				// Ordering by 10000 minus Kills puts the most kills first. For example, kills of
				// 5, 12 and 0 give keys 9995, 9988 and 10000, so the order is 12, 5, 0. Each row's
				// sibling index is then set to its position in that order.
				foreach( var el in from el in base.transform.parent.GetComponentsInChildren<InGameTeamListElement>() orderby( 10000 - el.Kills) select el)
				{
					el.transform.SetSiblingIndex(cur);
					++cur;
				}
			}
			else if(ItemPropertiesName.ServerAi == name)
			{
				Destroy(gameObject);
			}
		}
		
		/// <summary>
		/// With an enemy team, the row goes under my-team list when its item's team equals the
		/// local player's team, and under the enemy list otherwise. Without an enemy team, every
		/// row goes under my-team list. Passing false to SetParent keeps the row's local layout
		/// values.
		/// </summary>
		public void OnLocalPlayerChangeTeam()
		{
			if(Game.Instance.Rules.HaveEnamyTeam)
			{
				if(m_item.Team == Game.Instance.Rules.LocalPlayer.Item.Team)
				{
					transform.SetParent(m_myTeamList,false);
				
				}
				else
				{
					transform.SetParent(m_enamyTeamList,false);
				}
			}
			else
			{
				transform.SetParent(m_myTeamList,false);			
			}
		}
		
		/// <summary>
		/// Clears m_item first so that OnDestroy skips unsubscribing from an item that is being
		/// destroyed. It then asks the app entry to destroy this row with no delay.
		/// </summary>
		void OnItemDestroy (MMO.Client.Unity.Item item)
		{
			m_item = null;
			EntryPoint.AppEntry.DestroyGameObject(gameObject, 0);
		}
	}
}
