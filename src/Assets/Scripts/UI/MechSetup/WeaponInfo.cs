/*
 * Fills a weapon detail panel from the static weapon, bullet and interactor tables, and handles
 * buying that weapon. UpdateData records the weapon id and sets the name, icon and description. It
 * then fills or hides each stat row and decides whether the buy button shows. OnPressTryBuy reads
 * the same recorded id, checks the player's balance and sends a purchase request. The reply
 * arrives in Responce_TryBuyWeapon, which re-enables the button and hides it on success. Each stat
 * helper finds its row by type through GetParamInfo and hides the row when its computed value is
 * zero.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using MMO.Client.Unity.Services;
using MMO.Common;
using MMO.Common.Operations;
using Core;
using Core.Weapon;
using LevelObjects;
using UnityEngine.Analytics;

namespace UI.MechSetup
{
	public class WeaponInfo : MonoBehaviour
	{
		public Text m_name;
		public Text m_infoText;
		public Image m_icon;
		public ParamInfo[] m_params;
		public Button m_buyBtn;
		public Text m_price;
		public Image m_iconSoftPrice;
		public Image m_iconHardPrice;
		public SelectCharacterScreen m_root;
		
		int m_currWeaponId;

		public void UpdateData(int weaponDbId)
		{
			// Kept so that OnPressTryBuy and its reply refer to the weapon shown last.
			m_currWeaponId = weaponDbId;
			
			WeaponController wpController = Factory.Instance.m_weapons[weaponDbId];
			MMO.DbProxy.StaticData.weapon dbRecored = StaticDb.Instance.weapon[weaponDbId];
			
			m_icon.sprite = wpController.m_icon;
			m_name.text = dbRecored.name.Value;
			m_infoText.text = dbRecored.description.Value;

            // Melee weapons show no stats: every row in m_params is hidden instead of filled.
            if (dbRecored.weapon_type_id.Value != (int)MMO.DbProxy.StaticData.EWeaponType.MELEE)
            {
                UpdateDamage(wpController, dbRecored, GetParamInfo(ParamInfo.EParamType.DAMAGE));
                UpdateAttackSpeed(wpController, dbRecored, GetParamInfo(ParamInfo.EParamType.ATTACK_SPEED));
                UpdateRange(wpController, dbRecored, GetParamInfo(ParamInfo.EParamType.RANGE));
                UpdateBulletsCount(wpController, dbRecored, GetParamInfo(ParamInfo.EParamType.BULLETS_COUNT));
                UpdateReloadTime(wpController, dbRecored, GetParamInfo(ParamInfo.EParamType.RELOAD_TIME));
                UpdateAOE(wpController, dbRecored, GetParamInfo(ParamInfo.EParamType.AOE));
            }
            else
            {
                foreach (ParamInfo pi in m_params)
                    pi.m_obj.gameObject.SetActive(false);
            }

				if(m_buyBtn != null)
				{
					m_buyBtn.gameObject.SetActive(true);
					// Exactly one currency icon is visible: the hard one when is_hard_price is 1,
					// the soft one for any other value.
					m_iconSoftPrice.gameObject.SetActive(dbRecored.is_hard_price.Value != 1);
					m_iconHardPrice.gameObject.SetActive(dbRecored.is_hard_price.Value == 1);
						
					m_price.text = dbRecored.price.Value.ToString();
						
					// Free weapons never show the button; otherwise it is hidden as soon as any
					// item the player holds refers to this weapon id.
					if(StaticDb.Instance.weapon[dbRecored.id.Value].price.Value == 0)
					{
						m_buyBtn.gameObject.SetActive(false);
					}
					else
					{		
						foreach(MMO.DbProxy.StaticData.item item in Reseption.RcClient.Instance.Rc.Items)
						{
							if(item.weapon_id.Value == dbRecored.id.Value)
							{
								m_buyBtn.gameObject.SetActive(false);
								break;
							}						
						}
					}
				}
		}

		public void OnPressTryBuy()
		{
			var dbRecored = StaticDb.Instance.weapon[m_currWeaponId];
			
			// Hard-price weapons are checked against Money and all others against Golds; either
			// shortfall opens the same buy dialog on the root screen and sends no request.
			if(dbRecored.is_hard_price.Value == 1)
			{
				if(Reseption.RcClient.Instance.Rc.Money < dbRecored.price.Value)
				{
					m_root.OnPressShowBuyGoldsDlg();
					return;
				}
			}
			else
			{
				if(Reseption.RcClient.Instance.Rc.Golds < dbRecored.price.Value)
				{
					m_root.OnPressShowBuyGoldsDlg();
					return;
				}
			}		
			
			
			// Stays disabled until the reply arrives, so a second tap cannot send a duplicate
			// request.
			m_buyBtn.interactable = false;
			MMO.Client.Unity.Operations.Cl2Rc_TryBuyWeapon.SendRequest(Reseption.RcClient.Instance.Rc, m_currWeaponId, Responce_TryBuyWeapon);		
		}

		void Responce_TryBuyWeapon(IOperationHandler handler, EOpRet retCode)
		{
			// Re-enabled on every reply, failed ones included, before the return code is checked.
			m_buyBtn.interactable = true;
			
			if(retCode != EOpRet.Ok)
				return;
			
			var res = (handler.GetResponse() as Cl2Rc_TryBuyWeapon.Response);
			if(res.m_success)
			{
				// A bought weapon cannot be bought again, so the button goes away; the analytics
				// event records the weapon name, the level derived from XP and both balances.
				m_buyBtn.gameObject.SetActive(false);

                Analytics.CustomEvent("BuyWeapon", new Dictionary<string, object>
                {
                    { "name", StaticDb.Instance.weapon[res.m_weaponId].name.Value },
                    { "user_level", Game.Xp2LevelId(Reseption.RcClient.Instance.Rc.Xp).ToString() },
                    { "money", Reseption.RcClient.Instance.Rc.Money },
                    { "golds", Reseption.RcClient.Instance.Rc.Golds }
                });
             }
		}
		
		
		/// <summary>
		/// Returns the first row with the given type, or null when m_params has none.
		/// </summary>
		ParamInfo GetParamInfo(ParamInfo.EParamType tp)
		{
			foreach(ParamInfo info in m_params)
			{
				if(info.m_type == tp)
					return info;
			}
			return null;
		}

		void UpdateDamage(WeaponController wpController, MMO.DbProxy.StaticData.weapon dbRecored, ParamInfo info)
		{
			float damage = 0;
			float damage2 = 0;
			float damage2_time = 0;
			var bulletInfo = StaticDb.Instance.bullet[dbRecored.bullet_id.Value];
			
			var ia = StaticDb.Instance.interactor[bulletInfo.interactor_id.Value];
			if(ia.is_damage.Value == 1)
				damage = bulletInfo.power.Value;
			
			if(bulletInfo.interactor2_id != null)
			{
				var ia2 = StaticDb.Instance.interactor[bulletInfo.interactor2_id.Value];
				if(ia2.is_damage.Value == 1)
				{
					damage2_time = bulletInfo.interactor2_time.Value;
					damage2 += bulletInfo.power2.Value;
				}
			}
			
			// Only the primary damage is multiplied by bullets per attack: power 10 with 3 bullets
			// gives 30. A damage-dealing second interactor with power2 5 over 2 s then renders as
			// 30 followed by a red "5(2s)".
			damage *= dbRecored.bullets_per_attack.Value;
			
			// The row is hidden when primary damage is zero, even if there is secondary damage.
			info.m_obj.gameObject.SetActive(damage != 0);
			
			if(damage2 > 0)
				info.m_value.text = damage.ToString() + "+<color=#ff0000>" + damage2.ToString() + "(" + damage2_time.ToString() + "s)" + "</color>";
			else
				info.m_value.text = damage.ToString();
		}

		void UpdateAttackSpeed(WeaponController wpController, MMO.DbProxy.StaticData.weapon dbRecored, ParamInfo info)
		{
			int attacksPerMinute = 0;
			var bulletInfo = StaticDb.Instance.bullet[dbRecored.bullet_id.Value];
			
			// Converts the cooldown in seconds to attacks per minute, truncated: 0.5 s gives 120
			// and 0.7 s gives 85. A zero or negative cooldown leaves 0 and hides the row.
			if(dbRecored.cooldown.Value > 0)
				attacksPerMinute = (int)(60.0f / dbRecored.cooldown.Value);
			
			info.m_obj.gameObject.SetActive(attacksPerMinute != 0);
			info.m_value.text = attacksPerMinute.ToString();
		}

		void UpdateRange(WeaponController wpController, MMO.DbProxy.StaticData.weapon dbRecored, ParamInfo info)
		{
			int range = 0;
			var bulletInfo = StaticDb.Instance.bullet[dbRecored.bullet_id.Value];

            // Range is how far a bullet travels in its lifetime, truncated: a life time of 2 at
            // speed 35 gives 70.
            range = (int)(bulletInfo.life_time.Value * bulletInfo.speed.Value);

            info.m_obj.gameObject.SetActive(range != 0);
            info.m_value.text = range.ToString();
		}

		void UpdateBulletsCount(WeaponController wpController, MMO.DbProxy.StaticData.weapon dbRecored, ParamInfo info)
		{
			int number = 0;
			var bulletInfo = StaticDb.Instance.bullet[dbRecored.bullet_id.Value];
			
			// Integer division gives attacks per magazine: 30 bullets fired 3 per attack shows 10,
			// and 31 still shows 10.
			number = dbRecored.bullets_count.Value / dbRecored.bullets_per_attack.Value;
			
			info.m_obj.gameObject.SetActive(number != 0);
			info.m_value.text = number.ToString();
		}

		void UpdateReloadTime(WeaponController wpController, MMO.DbProxy.StaticData.weapon dbRecored, ParamInfo info)
		{
			float time = 0;
			var bulletInfo = StaticDb.Instance.bullet[dbRecored.bullet_id.Value];
			
			time = dbRecored.reload_time.Value;

			// Hidden when the reload time is zero or negative; otherwise shown with an "s" suffix.
			info.m_obj.gameObject.SetActive(time > 0.0f);
			info.m_value.text = time.ToString() + "s";
		}

		void UpdateAOE(WeaponController wpController, MMO.DbProxy.StaticData.weapon dbRecored, ParamInfo info)
		{
			int aoe = 0;
			var bulletInfo = StaticDb.Instance.bullet[dbRecored.bullet_id.Value];
			
			// The explosion radius is truncated to a whole number, so a radius below 1 hides the
			// row.
			aoe = (int)bulletInfo.explosion_radius.Value;
			
			info.m_obj.gameObject.SetActive(aoe > 0);
			info.m_value.text = aoe.ToString();
		}
	}
}
