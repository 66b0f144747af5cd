/*
 * One row in a weapon selection list. Init stores the weapon id, the row's list index and the
 * owning selector, and shows the icon and name; a press passes the index, not the id, back to the
 * owner.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Client.Unity.Services;
using MMO.Common;
using MMO.Common.Operations;
using MMO.DbProxy;
using Core.Weapon;

namespace UI.MechSetup
{
	public class WeaponsListItem : MonoBehaviour
	{
		public Image m_icon;
		public Text m_name;

		public int WeaponDbId {get{return m_id;}}
		
		int m_id;
		int m_index;
		SelectSlotWeapon m_owner;
		
		public void Init(SelectSlotWeapon owner, int id, int index, Sprite icon, string name)
		{
			m_owner = owner;
			m_id = id;
			m_index = index;
			m_icon.sprite = icon;
			m_name.text = name;
        }


		public void OnPressToItem()
		{
			m_owner.OnClickVehicleList(m_index);
		}

	}
}
