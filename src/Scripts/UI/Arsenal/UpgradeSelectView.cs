/*
 * Shows one part's upgrade counter for the selected vehicle, such as "2/5", refreshing it every
 * half second while enabled, and exposes the highlight toggle that ArsenalView sets.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using MMO.Common.Operations;
using Stores;

namespace UI.Arsenal
{
	public class UpgradeSelectView : MonoBehaviour 
	{
		public SelectCharacterScreen m_root;

		public EUpgradeType m_eType;
		
		public Text m_levelsCount;

		public Transform m_selection;

		private int m_iCurrLevel;

		/// <summary>
		/// Write-only: shows or hides the highlight marker.
		/// </summary>
		public bool Select
		{
			set
			{
				m_selection.gameObject.SetActive(value);
			}
		}

		private void OnEnable()
		{
			StartCoroutine(UpdateLables());
		}

		private IEnumerator UpdateLables()
		{
			// задержка из-за того что а вот если мы зашли первый раз в пвп машинку и сразу перешли на апгрейды, сервера еще не отработал запрос на начало улучшения
			yield return null;
			
			while (true)
			{
				yield return new WaitForSeconds(0.5f);

				// If no item matches the vehicle, the previously read level stays on screen.
				foreach(StaticData.item iItem in  Reseption.RcClient.Instance.Rc.Items)
				{
					if (iItem.vehicle_id.IsNull)
						continue;
					
					if (iItem.vehicle_id.Value == m_root.SelectedVehicle)
					{
						switch (m_eType)
						{
						case EUpgradeType.Tower: 
							m_iCurrLevel = iItem.upgrade_tower.Value; 
							break;
						case EUpgradeType.Cannon: 
							m_iCurrLevel = iItem.upgrade_gun.Value; 
							break;
						case EUpgradeType.Armor: 
							m_iCurrLevel = iItem.upgrade_armor.Value; 
							break;
						case EUpgradeType.Track: 
							m_iCurrLevel = iItem.upgrade_track.Value; 
							break;
						case EUpgradeType.Engine: 
							m_iCurrLevel = iItem.upgrade_engine.Value; 
							break;
						}
						
						break;
					}
				}
	
				// A non-negative level n shows as n and a negative -n as n-1, so -3 shows "2/5",
				// the same count ArsenalView applies to the stats.
				if (m_iCurrLevel >= 0)
				{
					m_levelsCount.text = m_iCurrLevel.ToString() + "/5";
				}
				else
				{
					m_levelsCount.text = ((-m_iCurrLevel - 1).ToString()) +"/5";
				}
			}
		}
	}
}
