/*
 * Each frame, copies the local player's active pick-up bonuses into a fixed row of slots in order,
 * showing each weapon's factory icon, and hides the slots left over.
 */
using UnityEngine;
using Core;
using Stores;

namespace UI
{
	public class ActivePickUpView : MonoBehaviour
	{
		public ActivePickUpViewSlot[] m_slots;

		private void Update()
		{
			if (Game.Instance.Rules.LocalPlayer == null)
				return;

			int index = 0;
			foreach (LevelObjects.Weapon iWeapon in Game.Instance.Rules.LocalPlayer.ActivePickUpBonuses)
			{
				int iId = iWeapon.Record.id.Value;
				m_slots[index].m_weapon = iWeapon;
				m_slots[index].m_icon.sprite = LevelObjects.Factory.Instance.m_weapons[iId].m_icon;
				m_slots[index].gameObject.SetActive(true);
				++index;

				// если слотов не хватает то выходим
				if (index >= m_slots.Length)
					break;
			}

			for (int i = index; i < m_slots.Length; i++)
			{
				m_slots[i].gameObject.SetActive(false);
			}
		}
	}
}
