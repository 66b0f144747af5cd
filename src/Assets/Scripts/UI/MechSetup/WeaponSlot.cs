/*
 * Shows the weapon chosen for one mech slot type as an icon and name, and as a model mounted on
 * the owner's preview mech. The choice is persisted in LocalStorage per slot. Init must run first,
 * because SetWeapon reads the owner's mech and material.
 */
using UnityEngine;
using LevelObjects;
using Core.Weapon;
using Core;
using MMO.DbProxy;
using TMPro;
using UnityEngine.UI;
using MMO.Client.Unity.Services;
using MMO.Common;
using MMO.Common.Operations;

namespace UI.MechSetup
{
	public class WeaponSlot : MonoBehaviour
	{
		public ESlotType m_slotType;
		public  MMO.DbProxy.StaticData.EWeaponSlotType m_weaponSlotType;
		public Image m_icon;
		public TextMeshProUGUI m_name;

		public int WeaponDbId { get; private set; }

		SetupWeapons m_owner;
		WeaponView m_weaponView;
		
		public void Init(SetupWeapons owner)
		{
			m_owner = owner;
			
			// The stored id goes through SetWeapon, so an invalid id is replaced by a default and
			// written back.
			int weaponId = LocalStorage.Instance.m_mechSlots[(int)m_slotType];
			SetWeapon(weaponId);
		}
		
		public void OnPressChange()
		{
			m_owner.OnPressChangeSlot(this);
		}

		public void SetWeapon(int dbId, bool saveToStorage = true)
		{
			// Ids that are negative or absent from the weapon table fall back to GetDefault.
			if(!IsValid(dbId))
				dbId = GetDefault();
			
			WeaponDbId = dbId;
			
			m_icon.sprite = Factory.Instance.m_weapons[dbId].m_icon;
			m_name.text = StaticDb.Instance.weapon[dbId].name.Value;

			// The previous model is destroyed before the new one is mounted.
			if(m_weaponView != null)
				GameObject.Destroy(m_weaponView.gameObject);
			m_weaponView = null;
			
			foreach(var ws in m_owner.Mech.m_weaponSlots)
			{
				if(ws.m_type == m_slotType)
				{
					var wv = GameObject.Instantiate(Factory.Instance.m_weapons[dbId].m_viewPref);
					wv.transform.SetParent(ws.transform, false);
					wv.transform.localPosition = Vector3.zero;
					wv.transform.localRotation = Quaternion.identity;
					wv.Init(false);
					
					m_weaponView = wv;
					
					// Every mesh under the new model takes the owner's mech material.
					var materials = wv.GetComponentsInChildren<MeshRenderer>();
					foreach(var material in materials)
					{
						material.material = m_owner.MechMaterial;
					}
				}
			}
			
			// With saveToStorage false the choice is displayed but storage is left as it was.
			if(saveToStorage)
			{
				LocalStorage.Instance.m_mechSlots[(int)m_slotType] = dbId;
				LocalStorage.Instance.Save();
			}
		}
		
		
		bool IsValid(int id)
		{
			if(id < 0 || ! StaticDb.Instance.weapon.ContainsKey(id))
				return false;
			
			return true;			
		}
		
		
		int GetDefault()
		{
			// Picks the first Factory weapon index whose table slot type matches m_weaponSlotType
			// and which the player owns; the index is used directly as the database id. If no
			// index qualifies, the fixed id 14 is returned.
			for(int i=0;i<Factory.Instance.m_weapons.Length;i++)
			{
				var wp = Factory.Instance.m_weapons[i];
				if(wp == null)
					continue;
				
				var info = StaticDb.Instance.weapon[i];
				var slotType = info.weapon_slot_type_id.Value;
				
				
				if(slotType == (int)(m_weaponSlotType))
				{
					if(Reseption.RcClient.Instance.Rc.IsHaveWeapon(info.id.Value))
					{
						return i;
					}
				}
			}
			return 14;
		}
	}
}
