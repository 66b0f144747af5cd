/*
 * Drives the arsenal screen for the selected vehicle. Pressing one of the five part buttons
 * highlights that part's UpgradeSelectView, shows its details in UpgradeInfoView and fills
 * TankRoleParamsView with two stat sets. Both sets come from ApplyUpgradeParams, which copies the
 * static vehicle stats and applies the levels stored on the player's owned item. On enable the
 * screen opens on the Tower part. When UpgradeInfoView raises onUpgradeComplite, both stat sets
 * are rebuilt so they match the new level.
 */
using UnityEngine;
using MMO.Common.Operations;

namespace UI.Arsenal
{
	public class ArsenalView : MonoBehaviour
	{
		public SelectCharacterScreen m_root;
		
		public TankRoleParamsView m_roleParams;
		
		public UpgradeSelectView[] m_arUpgradesView;

		public UpgradeInfoView m_upgradeView;

		public void OnPressSelectTower()
		{
			SelectUpgrade (EUpgradeType.Tower);
		}

		public void OnPressSelectCannon()
		{
			SelectUpgrade (EUpgradeType.Cannon);
		}

		public void OnPressSelectArmor()
		{
			SelectUpgrade (EUpgradeType.Armor);
		}
		
		public void OnPressSelectEngine()
		{
			SelectUpgrade (EUpgradeType.Engine);
		}

		public void OnPressSelectTrack()
		{
			SelectUpgrade (EUpgradeType.Track);
		}

		private void SelectUpgrade(EUpgradeType eType)
		{
			// Views whose m_eType matches are marked and all others cleared, so the highlight
			// follows the last pressed part.
			foreach (var el in m_arUpgradesView)
			{
				if (el.m_eType == eType)
				{
					el.Select = true;
				}
				else
				{
					el.Select = false;
				}
			}
			
			m_upgradeView.Select(eType, m_root.SelectedVehicle);
			// DiffVehicle gets the stats at the stored levels and CurrVehicle the same stats with
			// the chosen part one level higher, so the role view can compare them.
			m_roleParams.DiffVehicle = ApplyUpgradeParams(m_root.SelectedVehicle, StaticDb.Instance.vehicle[m_root.SelectedVehicle], false, eType);
			m_roleParams.CurrVehicle = ApplyUpgradeParams(m_root.SelectedVehicle, StaticDb.Instance.vehicle[m_root.SelectedVehicle], true, eType);
			m_roleParams.UpdateView();
		}
		
		
		/// <summary>
		/// Same recomputation as at the end of SelectUpgrade, run after an upgrade ends so the
		/// stats use the item's new stored level.
		/// </summary>
		private void OnUpgradeComplite(EUpgradeType eType)
		{
			m_roleParams.DiffVehicle = ApplyUpgradeParams(m_root.SelectedVehicle, StaticDb.Instance.vehicle[m_root.SelectedVehicle], false, eType);
			m_roleParams.CurrVehicle = ApplyUpgradeParams(m_root.SelectedVehicle, StaticDb.Instance.vehicle[m_root.SelectedVehicle], true, eType);
			m_roleParams.UpdateView();
		}
		
		/// <summary>
		/// Only damage, attackspeed, hardness and speed are copied into the new record before the
		/// upgrade calls change it. Levels come from the first item whose vehicle_id matches; if
		/// none matches, the copied stats are returned as they are.
		/// </summary>
		public StaticData.vehicle ApplyUpgradeParams(int iVehicleId, StaticData.vehicle currParams, bool bAdd, EUpgradeType eAddType)
		{
			StaticData.vehicle baseParams = StaticDb.InstantiateVehicleRecord;
			baseParams.damage.Value = currParams.damage.Value;
			baseParams.attackspeed.Value = currParams.attackspeed.Value;
			baseParams.hardness.Value = currParams.hardness.Value;
			baseParams.speed.Value = currParams.speed.Value;
			
			foreach(StaticData.item iItem in  Reseption.RcClient.Instance.Rc.Items)
			{
				if (iItem.vehicle_id.IsNull)
					continue;
				
				if (iItem.vehicle_id.Value == iVehicleId)
				{
					// если текущий тип апа - tower и бонус буст - tower то нужно улучшить на 1 уровень больше
					if (bAdd && eAddType == EUpgradeType.Tower)
					{
						// A stored level n counts as n and a negative -n counts as n-1, and bAdd
						// adds one more. For example, 2 gives 2 (3 with bAdd), and -3 gives 2 (3
						// with bAdd).
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeTower(baseParams, System.Math.Abs(iItem.upgrade_tower.Value) + 1 + (iItem.upgrade_tower.Value < 0 ? -1 : 0));
					}
					else
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeTower(baseParams, System.Math.Abs(iItem.upgrade_tower.Value) +  (iItem.upgrade_tower.Value < 0 ? -1 : 0));
					}
					
					// The other parts follow the same rule, each getting the extra level only when
					// it is eAddType and bAdd is set.
					if (bAdd && eAddType == EUpgradeType.Cannon)
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeGun(baseParams, System.Math.Abs(iItem.upgrade_gun.Value) + 1 + (iItem.upgrade_gun.Value < 0 ? -1 : 0));
					}
					else
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeGun(baseParams, System.Math.Abs(iItem.upgrade_gun.Value) +  (iItem.upgrade_gun.Value < 0 ? -1 : 0));
					}
					
					if (bAdd && eAddType == EUpgradeType.Armor)
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeArmor(baseParams, System.Math.Abs(iItem.upgrade_armor.Value) + 1 + (iItem.upgrade_armor.Value < 0 ? -1 : 0));
					}
					else
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeArmor(baseParams, System.Math.Abs(iItem.upgrade_armor.Value) +  (iItem.upgrade_armor.Value < 0 ? -1 : 0));
					}
					
					if (bAdd && eAddType == EUpgradeType.Track)
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeTrack(baseParams, System.Math.Abs(iItem.upgrade_track.Value) + 1 + (iItem.upgrade_track.Value < 0 ? -1 : 0));
					}
					else
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeTrack(baseParams, System.Math.Abs(iItem.upgrade_track.Value) +  (iItem.upgrade_track.Value < 0 ? -1 : 0));
					}
					
					if (bAdd && eAddType == EUpgradeType.Engine)
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeEngine(baseParams, System.Math.Abs(iItem.upgrade_engine.Value) + 1 + (iItem.upgrade_engine.Value < 0 ? -1 : 0));
					}
					else
					{
						StaticData.Upgrades.UpgradesInfo.ApplyUpgradeEngine(baseParams, System.Math.Abs(iItem.upgrade_engine.Value) + (iItem.upgrade_engine.Value < 0 ? -1 : 0));
					}
					// Only the first matching item is applied.
					break;
				}
			}
			
			return baseParams;
		}
		
		
		private void Start () 
		{
			// OnDestroy removes this handler again; a new delegate for the same method on the same
			// instance compares equal, so the removal matches.
			m_upgradeView.onUpgradeComplite += new System.Action<EUpgradeType>(OnUpgradeComplite);
		}
		
		private void OnDestroy()
		{
			m_upgradeView.onUpgradeComplite -= new System.Action<EUpgradeType>(OnUpgradeComplite);
		}

		private void OnEnable()
		{
			// Both sets start as the unupgraded static record, then SelectUpgrade(Tower) replaces
			// them with the upgraded stats.
			m_roleParams.CurrVehicle = StaticDb.Instance.vehicle[m_root.SelectedVehicle];
			m_roleParams.DiffVehicle = StaticDb.Instance.vehicle[m_root.SelectedVehicle];
			m_roleParams.UpdateView();
			
			foreach (var el in m_arUpgradesView)
			{
				el.Select = false;
			}
			SelectUpgrade(EUpgradeType.Tower);
		}

		private void Update () 
		{
			
		}
	}
}
