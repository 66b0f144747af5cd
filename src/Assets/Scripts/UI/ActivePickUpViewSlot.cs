/*
 * Sends a pick-up request for the weapon shown in this slot, choosing a target slot index from the
 * weapon record's slot type. Main-slot weapons go to index 0 or 1, depending on whether Weapons[2]
 * and Weapons[3] are filled and which of them is active. The other known types map to fixed
 * indices, and unknown types pass their raw type id through as the index.
 */
using UnityEngine;
using MMO.Client.Unity;
using LevelObjects;
using UnityEngine.UI;
using MMO.Common.World.Rules;
using MMO.Client.Unity.World.Rules;
using MMO.Common.Operations;
using MMO.DbProxy.StaticData;
using MMO.Client.Unity.Operations;
using EntryPoint;
using Core;
using MMO.Common;

namespace UI
{
	public class ActivePickUpViewSlot : MonoBehaviour
	{
		public LevelObjects.Weapon m_weapon;
		public Image m_icon;

		/// <summary>
		/// Static, so every slot instance shares it. When both main weapons are held and neither is
		/// active, it alternates the target between 0 and 1. It starts true, so the first such pick
		/// goes to 0.
		/// </summary>
		static bool s_oldPickAutoTargetSlot1 = true;

		public void OnPressPickUp()
		{
			// Stays 0 for a main-slot weapon whenever Weapons[2] is empty.
			ushort nSlot = 0;

			switch ( m_weapon.Record.weapon_slot_type_id.Value )
			{
				case (byte)WeaponSlotType.WEAPON_SLOT_MAIN:
					{
						if ( null != Game.Instance.Rules.LocalPlayer.Weapons[2] 
						    &&
						    null == Game.Instance.Rules.LocalPlayer.Weapons[3] )
						{
							// set second weapon
							nSlot = 1;
						}

						if ( null != Game.Instance.Rules.LocalPlayer.Weapons[2] 
						    &&
						    null != Game.Instance.Rules.LocalPlayer.Weapons[3] )
						{
							// hotswap first or second slot?
							if ( Game.Instance.Rules.LocalPlayer.ActiveWeapon == Game.Instance.Rules.LocalPlayer.Weapons[2] )
							{
								// hotswap first weapon
								nSlot = 0;
							}
							else
								if ( Game.Instance.Rules.LocalPlayer.ActiveWeapon == Game.Instance.Rules.LocalPlayer.Weapons[3] )
							{
								// hotswap second weapon
								nSlot = 1;
							}
							else
							{
								nSlot = s_oldPickAutoTargetSlot1 ? (ushort)0 : (ushort)1;
							}
							// Flips on every pick where both main weapons are held, including the
							// picks where the active weapon already chose the slot.
							s_oldPickAutoTargetSlot1 = !s_oldPickAutoTargetSlot1;
						}
					}
					break;

				case (byte)WeaponSlotType.WEAPON_SLOT_ADDITIONAL:
					nSlot = 2;
					break;
				case (byte)WeaponSlotType.WEAPON_SLOT_SECONDARY:
					nSlot = 4;
					break;
				case (byte)WeaponSlotType.WEAPON_SLOT_DAGGER:
					nSlot = 3;
					break;
				case ( byte )WeaponSlotType.WEAPON_SLOT_GRENADE:
					nSlot = 5;
					break;
					
				case ( byte )WeaponSlotType.WEAPON_SLOT_HEAVY:
					nSlot = 6;
					break;
				case ( byte )WeaponSlotType.WEAPON_SLOT_MELEE:
					nSlot = 7;
					break;
				default:	
					// Unknown slot types use their type id directly as the slot index.
					nSlot = (ushort)m_weapon.Record.weapon_slot_type_id.Value;
					break;
			}
			
			TryPickUp.SendRequest(Game.Instance.NetGame, 
			                      Game.Instance.Rules.LocalPlayer.Item, m_weapon.Item, nSlot, null );
		}
	}
}
