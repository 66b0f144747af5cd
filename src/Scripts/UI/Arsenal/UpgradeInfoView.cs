/*
 * Shows one upgrade part of the selected vehicle: name, description, start and finish prices and,
 * during an upgrade, a countdown with a progress bar. Select reads the part's stored level and
 * sets the buttons. Start and finish presses check the price against the balance and send server
 * requests, whose replies arrive in the OnResive_ handlers. A running upgrade enters a wait state
 * that Update advances, sending the end request itself when time runs out. With m_isSmallView the
 * panel stays hidden until an upgrade is active and then follows that upgrade.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MMO.Common.Operations;
using System;
using Reseption;
using Security;
using Stores;
using Stores.DataTypes;
using Reseption.DataTypes;
using StaticData.Upgrades;
using Loader;
using Fabric.Answers;
using Cl2Rc_TryStartUpgrade = MMO.Client.Unity.Operations.Cl2Rc_TryStartUpgrade;
using Cl2Rc_TryEndUpgrade = MMO.Client.Unity.Operations.Cl2Rc_TryEndUpgrade;

namespace UI.Arsenal
{
	public class UpgradeInfoView : MonoBehaviour 
	{
		public SelectCharacterScreen  m_root;

		public Button 				  m_buttonStartUpgrade;
		public Button 				  m_buttonEndNow;
		public Text   				  m_time;
		public Image  				  m_upgradeProgress;

		public Text 				  m_name;
		public Text 				  m_info;
		public Text 				  m_startPrice;
		public Text 				  m_endPrice;

		public bool					  m_isSmallView;

		public Transform			  	m_buyMoneyDlgPref;

		/// <summary>
		/// Raised with the part type after a successful end request, so listeners such as
		/// ArsenalView can refresh their stats.
		/// </summary>
		public System.Action<EUpgradeType> onUpgradeComplite;

		private EUpgradeType 			m_eType;

		/// <summary>
		/// Raw stored level, which may be negative; Math.Abs is applied wherever prices, times and
		/// stat levels are derived from it.
		/// </summary>
		private int 					m_iCurrLevel;
		
		/// <summary>
		/// While set, Update recomputes the countdown every frame.
		/// </summary>
		private bool 					m_bWaitUpgrade;

		public void OnEnable()
		{
			m_buttonEndNow.gameObject.SetActive(false);
			// нужно узнать текущее состояние активности
			if (m_isSmallView)
			{
				// The small panel stays invisible at alpha 0 until a successful start reply puts
				// it into the wait state.
				GetComponent<CanvasGroup>().alpha = 0.0f;

				Cl2Rc_TryStartUpgrade.SendRequest(RcClient.Instance.Rc, m_eType, m_root.SelectedVehicle, true, OnResive_TryStartUpgrade);
			}
		}

		public void Select(EUpgradeType eType, int iSelVehicleId)
		{
			m_name.text = LocalizedText.GetText("UPGRADE_NAME_"+eType.ToString());
			m_info.text = LocalizedText.GetText("UPGRADE_INFO_"+eType.ToString());

			m_bWaitUpgrade = false;
			m_eType = eType;
			// If no item matches the vehicle, m_iCurrLevel keeps the value from the previous call.
			foreach(StaticData.item iItem in  Reseption.RcClient.Instance.Rc.Items)
			{
				if (iItem.vehicle_id.IsNull)
					continue;

				if (iItem.vehicle_id.Value == iSelVehicleId)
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

			// A negative level with no active upgrade skips the price setup and asks the server
			// again with the flag set to true; the reply handler then decides what to show.
			if (m_iCurrLevel < 0 && RcClient.Instance.Rc.ActiveUpgrade == null)
			{
				m_buttonStartUpgrade.gameObject.SetActive(false);
				m_buttonEndNow.gameObject.SetActive(false);
				Cl2Rc_TryStartUpgrade.SendRequest(RcClient.Instance.Rc, m_eType, m_root.SelectedVehicle, true, OnResive_TryStartUpgrade);
				return;
			}

			// The start price is for the next level and the finish price for the current
			// magnitude. For example, stored level 2 shows the start price for level 3 and the
			// finish price for level 2.
			m_startPrice.text = UpgradesInfo.CalcStartPrice(System.Math.Abs(m_iCurrLevel)+1, m_root.SelectedVehicle).ToString();
			m_endPrice.text = UpgradesInfo.CalcEndPrice(System.Math.Abs(m_iCurrLevel), m_root.SelectedVehicle).ToString();
			m_time.gameObject.SetActive(false);
			m_buttonStartUpgrade.gameObject.SetActive(true);
			m_buttonEndNow.gameObject.SetActive(false);
			
			// Levels above 4 offer no further upgrade, matching the "/5" counter in
			// UpgradeSelectView.
			if (m_iCurrLevel > 4)
			{
				m_buttonStartUpgrade.gameObject.SetActive(false);
			}
			
			if (RcClient.Instance.Rc.ActiveUpgrade != null)
			{
				// Any active upgrade, on any vehicle or part, disables starting another.
				m_buttonStartUpgrade.interactable = false;
			}
			else
			{
				m_buttonStartUpgrade.interactable = true;
			}

			// Only the part being upgraded on this vehicle shows the countdown.
			if (RcClient.Instance.Rc.ActiveUpgrade != null && RcClient.Instance.Rc.ActiveUpgrade.UpgradeType == eType && 
			    RcClient.Instance.Rc.ActiveUpgrade.VehicleId == m_root.SelectedVehicle)
			{
				SwicthToWaitState();
			}
		}

		/// <summary>
		/// Same stat copy as ArsenalView.ApplyUpgradeParams, but it applies only the current part
		/// at |m_iCurrLevel|+1, and noUpgradesParams is not read.
		/// </summary>
		public StaticData.vehicle CalDiffParams(StaticData.vehicle currParams, StaticData.vehicle noUpgradesParams)
		{
			StaticData.vehicle baseParams = StaticDb.InstantiateVehicleRecord;
			baseParams.damage.Value = currParams.damage.Value;
			baseParams.attackspeed.Value = currParams.attackspeed.Value;
			baseParams.hardness.Value = currParams.hardness.Value;
			baseParams.speed.Value = currParams.speed.Value;

			switch (m_eType)
			{
			case EUpgradeType.Tower: 
				UpgradesInfo.ApplyUpgradeTower(baseParams, System.Math.Abs(m_iCurrLevel)+1); 
				break;
			case EUpgradeType.Cannon: 
				UpgradesInfo.ApplyUpgradeGun(baseParams, System.Math.Abs(m_iCurrLevel)+1); 
				break;
			case EUpgradeType.Armor: 
				UpgradesInfo.ApplyUpgradeArmor(baseParams, System.Math.Abs(m_iCurrLevel)+1); 
				break;
			case EUpgradeType.Track: 
				UpgradesInfo.ApplyUpgradeTrack(baseParams, System.Math.Abs(m_iCurrLevel)+1); 
				break;
			case EUpgradeType.Engine: 
				UpgradesInfo.ApplyUpgradeEngine(baseParams, System.Math.Abs(m_iCurrLevel)+1); 
				break;
			}

			return baseParams;
		}

		public void PressStartUpgrade()
		{
			int price = UpgradesInfo.CalcStartPrice(System.Math.Abs(m_iCurrLevel)+1, m_root.SelectedVehicle);		
			
			// The start price is checked against Golds and the finish price against Money. When
			// the balance is short, a purchase dialog is parented under the root screen and no
			// request is sent.
			if(price > RcClient.Instance.Rc.Golds)
			{
				Transform dlg = GameObject.Instantiate(m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
			
			Cl2Rc_TryStartUpgrade.SendRequest(RcClient.Instance.Rc, m_eType, m_root.SelectedVehicle, false, OnResive_TryStartUpgrade);
		}

		public void PressEndUpgrade()
		{
			int price = UpgradesInfo.CalcEndPrice(Math.Abs(m_iCurrLevel), m_root.SelectedVehicle);

			if(price > RcClient.Instance.Rc.Money)
			{
				Transform dlg = GameObject.Instantiate(m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
		
			// Takes the type and item from the active upgrade rather than m_eType, with the flag
			// true; Update sends the same request with false when time runs out.
			Cl2Rc_TryEndUpgrade.SendRequest(RcClient.Instance.Rc, RcClient.Instance.Rc.ActiveUpgrade.UpgradeType, RcClient.Instance.Rc.ActiveUpgrade.ItemId,
			                                                     true, OnResive_TryEndUpgrade);
		}

		private void OnResive_TryEndUpgrade(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet eRet)
		{
			// A failed operation or a nonzero m_retCode leaves the view unchanged.
			if (eRet != MMO.Common.EOpRet.Success)
				return;
			
			Cl2Rc_TryEndUpgrade.Handler pHandler = handler as Cl2Rc_TryEndUpgrade.Handler;
			if (pHandler != null && pHandler.Response.m_retCode == 0)
			{
				m_bWaitUpgrade = false;
				if (!m_isSmallView)
				{
					// The full view re-reads the level through Select, while the small view just
					// hides again below.
					Select(m_eType, m_root.SelectedVehicle);
				}
				// посылка события для обновления параметров машинки
				if (onUpgradeComplite != null)
				{
					onUpgradeComplite(m_eType);
				}
				
				if (m_isSmallView)
				{
					GetComponent<CanvasGroup>().alpha = 0.0f;
				}	
			}
		}

		private void OnResive_TryStartUpgrade(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet eRet)
		{
			if (eRet != MMO.Common.EOpRet.Success)
				return;

			Cl2Rc_TryStartUpgrade.Handler pHandler = handler as Cl2Rc_TryStartUpgrade.Handler;
			if (pHandler != null && pHandler.Response.m_iErrorCode == 0)
			{
				// The full view enters the wait state only if the started upgrade is this part on
				// this vehicle; the small view always follows the active upgrade.
				if ((RcClient.Instance.Rc.ActiveUpgrade.UpgradeType == m_eType  && RcClient.Instance.Rc.ActiveUpgrade.VehicleId == m_root.SelectedVehicle) || m_isSmallView)
					{
						SwicthToWaitState();
		                if (!m_isSmallView)
		                {
		                    Dictionary<string, object> eventData = new Dictionary<string, object>();
		                    eventData.Add("upgrade", pHandler.Response.m_upgradeType.ToString());
		                    eventData.Add("level", pHandler.Response.m_upgradeLevel.ToString());
		                    eventData.Add("item", RcClient.Instance.Rc.ActiveUpgrade.VehicleId.ToString());
		                    Answers.LogCustom("StartUpgrade", eventData);
		                }
					}
                
                // Only the full view sends analytics. Unity Analytics gets the vehicle name on
                // every successful start, and Answers gets the vehicle id inside the matching
                // branch above.
                if (!m_isSmallView)
                {
                    Dictionary<string, object> eventData = new Dictionary<string, object>();
                    eventData["upgrade"] = pHandler.Response.m_upgradeType.ToString();
                    eventData["level"] = pHandler.Response.m_upgradeLevel.ToString();
                    eventData["item"] = StaticDb.Instance.vehicle[RcClient.Instance.Rc.ActiveUpgrade.VehicleId].name.Value;
                    UnityEngine.Analytics.Analytics.CustomEvent("StartUpgrade", eventData);
                }
			
			}
		}

		/// <summary>
		/// Needs Rc.ActiveUpgrade to be set. Takes the level from it, shows the timer and finish
		/// button, and schedules a local notification for the expected end.
		/// </summary>
		private void SwicthToWaitState()
		{
			m_iCurrLevel = RcClient.Instance.Rc.ActiveUpgrade.Level;
			if (m_isSmallView)
			{
				m_eType = RcClient.Instance.Rc.ActiveUpgrade.UpgradeType;

				GetComponent<CanvasGroup>().alpha = 1.0f;
				m_name.text = LocalizedText.GetText("UPGRADE_NAME_"+m_eType.ToString());
			}

			m_bWaitUpgrade = true;

			if (m_buttonStartUpgrade != null)
			{
				m_buttonStartUpgrade.gameObject.SetActive(false);
			}

			m_time.text = string.Empty;
			m_upgradeProgress.fillAmount = 0.0f;
			m_buttonEndNow.gameObject.SetActive(true);
			m_time.gameObject.SetActive(true);
			m_endPrice.text = UpgradesInfo.CalcEndPrice(System.Math.Abs(RcClient.Instance.Rc.ActiveUpgrade.Level), m_root.SelectedVehicle).ToString();

			int iTotalTimeSec = UpgradesInfo.CalcTimeSeconds(RcClient.Instance.Rc.ActiveUpgrade.Level, RcClient.Instance.Rc.ActiveUpgrade.VehicleId);
			// Elapsed time counts from the reply's Time.time, and TimeDiff is also subtracted. For
			// example, total 600, reply at 100, now 250 and TimeDiff 30 give remaining
			// 600-150-30=420.
			int currTime = (int)(Time.time - RcClient.Instance.Rc.ActiveUpgrade.ResponceTime);
			int remaining = iTotalTimeSec - currTime - RcClient.Instance.Rc.ActiveUpgrade.TimeDiff;

			// The notification id stored under push.upgrade is cancelled first, so entering the
			// wait state again leaves one pending notification, due 10 seconds after the expected
			// end.
			if (PlayerPrefs.HasKey("push.upgrade"))
			{
				SA.Common.Pattern.Singleton<UM_NotificationController>.Instance.CancelLocalNotification(PlayerPrefs.GetInt("push.upgrade",0));
			}

			int notificationId = SA.Common.Pattern.Singleton<UM_NotificationController>.Instance.ScheduleLocalNotification("Upgrade complete.", "Return to game and try it!", remaining+10);
			PlayerPrefs.SetInt("push.upgrade",notificationId);
			PlayerPrefs.Save();
		}

		private void Start () 
		{
			
		}
		
		private void Update () 
		{
			// ActiveUpgrade is read every frame, so the countdown follows any change the server
			// makes to it.
			if (m_bWaitUpgrade)
			{
				int iTotalTimeSec = UpgradesInfo.CalcTimeSeconds(RcClient.Instance.Rc.ActiveUpgrade.Level, RcClient.Instance.Rc.ActiveUpgrade.VehicleId);
				int currTime = (int)(Time.time - RcClient.Instance.Rc.ActiveUpgrade.ResponceTime);
				int remaining = iTotalTimeSec - currTime - RcClient.Instance.Rc.ActiveUpgrade.TimeDiff;
				
				if (remaining >= 0)
				{
					// With the numbers above, the fill is (150+30)/600 = 0.3.
					m_upgradeProgress.fillAmount = ((float)(currTime+RcClient.Instance.Rc.ActiveUpgrade.TimeDiff)/(float)iTotalTimeSec);
					m_time.text = Time2Str(remaining);

				}
				else
				{
					m_time.gameObject.SetActive(false);
					m_buttonEndNow.gameObject.SetActive(false);
					if (m_buttonStartUpgrade != null)
					{
						m_buttonStartUpgrade.gameObject.SetActive(false);
					}
					// Clearing the flag before sending means the automatic end request goes out
					// only once.
					m_bWaitUpgrade = false;
					
					Cl2Rc_TryEndUpgrade.SendRequest(RcClient.Instance.Rc, RcClient.Instance.Rc.ActiveUpgrade.UpgradeType, RcClient.Instance.Rc.ActiveUpgrade.ItemId,
					                                false, OnResive_TryEndUpgrade);
				}
			}
		}


		/// <summary>
		/// Formats seconds as h:mm:ss when there are hours, otherwise m:ss. For example, 3725 gives
		/// "1:02:05", 65 gives "1:05" and 5 gives "0:05".
		/// </summary>
		public string Time2Str(int iTime)
		{
			int sec = 0;
			int min = 0;
			int h = 0;

			int leftTime = iTime;
			if (leftTime >= 3600)
			{
				h = leftTime/3600;
				leftTime %= 3600;
			}

			if (leftTime >= 60)
			{
				min = leftTime/60;
				leftTime %= 60;
			}

			sec = leftTime;

			string result = string.Empty;
			if (h > 0)
			{
				result = h.ToString() + ":";
			}

			if (min < 10 && h > 0)
			{
				result = result + "0" + min.ToString() + ":";
			}
			else
			{
				result = result + min.ToString() + ":";
			}

			if (sec < 10)
			{
				if (min > 0 || h > 0)
				{
					result = result + "0" + sec.ToString();
				}
				else
				{
					result = result + "0" + sec.ToString();
				}
			}
			else
			{
				result = result + sec.ToString();
			}

			return result;
		}
	}
}
