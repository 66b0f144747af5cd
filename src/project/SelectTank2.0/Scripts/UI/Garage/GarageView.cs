/*
 * Drives the garage screen, where the player browses vehicles, hats and parachutes, previews them,
 * buys them and picks which one is in use. OpenPage switches between three tabs and resets the
 * preview, the camera target and the buy/select buttons for that tab. The OnPressSelect methods
 * and the per-frame Update keep the buy and select buttons in line with ownership and with the
 * choice stored in LocalStorage or in m_root. The buy methods check the player's balance first,
 * then either open the not-enough-money dialog or send a purchase request whose callback saves the
 * new choice. Start must run before the camera animation, because it captures the camera's rest
 * position.
 */
using UnityEngine;
using System.Collections;
using System;
using Reseption;
using MMO.Common;
using MMO.Common.NetData;
using building2;
using UI.Group;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using UI.Shop;

namespace UI.Garage
{
	public class GarageView:MonoBehaviour
	{
		public SelectCharacterScreen m_root;
		public Transform m_tankViewPivot;
		public RectTransform m_content;


		public Transform m_selectButton;
		public Transform m_buyButton;
		public UnityEngine.UI.Text m_buyPrice;
		public Transform m_buyPriceSoftIcon;
		public Transform m_buyPriceHardIcon;
		public Transform m_buyMoneyDlgPref;

		public UnityEngine.UI.Button m_btnSkins;
		public UnityEngine.UI.Button m_btnHats;
		public UnityEngine.UI.Button m_btnParachutes;

		public Transform m_charPlace;
		public Transform m_parachute;
		public Material m_parachuteMaterial;

		/// <summary>
		/// Vehicle id being browsed on the skins tab. Once the player confirms it, it is copied
		/// into m_root.SelectedVehicle.
		/// </summary>
		private int m_selectVehicleId;
		/// <summary>
		/// Last vehicle id that Update built the preview and buttons for. Setting it to -1 makes
		/// the next Update rebuild them.
		/// </summary>
		private int m_oldSelectId = -1;

		public RectTransform m_skinPage;
		public RectTransform m_patachutPage;
		public RectTransform m_hatPage;

		public UnityEngine.Camera m_camera;
		private UnityEngine.Vector3 m_startCameraPos;

		public enum EPage { SKINS, HATS,PATACHUTES };
		private EPage m_page;
		/// <summary>
		/// Custom item id currently previewed on the hats or parachutes tab. It is read by the buy
		/// methods, by the select handler and by Update.
		/// </summary>
		private int m_selectCustomItemId;
		/// <summary>
		/// Stays -1 until ShowVehicle is called. When it is set, Start browses this vehicle instead
		/// of the saved selection.
		/// </summary>
		private int m_showVehicleId = -1;

		/// <summary>
		/// Confirms the previewed item for the current tab. A vehicle goes to m_root; a hat or
		/// parachute id is written to LocalStorage and saved straight away.
		/// </summary>
		public void OnPressSelectCurrVehicle () {
			
			if (m_page == EPage.SKINS) {
				m_root.SelectedVehicle = m_selectVehicleId;
			} else if (m_page == EPage.PATACHUTES) {
				Core.LocalStorage.Instance.m_parachuteId = m_selectCustomItemId;
				Core.LocalStorage.Instance.Save ();
			} else {
				Core.LocalStorage.Instance.m_hatId = m_selectCustomItemId;
				Core.LocalStorage.Instance.Save ();
			}
		}
		
		public void OnPressBuyVehicle () {
			TryBuySelected ();
		}
		

		public void OnPressOpenSkins() {
			OpenPage (EPage.SKINS);
		}
		
		public void OnPressOpenHats() {
			OpenPage (EPage.HATS);
		}

		public void OnPressOpenParachutes() {
			OpenPage (EPage.PATACHUTES);
		}

		public void OpenPage(EPage page)
		{
			// m_page is set before the switch, because StartAnimCamera and the later Update calls
			// read it to choose their behaviour.
			m_page = page;
			switch (page)
			{
			case EPage.SKINS:
				m_skinPage.gameObject.SetActive(true);
				m_hatPage.gameObject.SetActive(false);
				m_patachutPage.gameObject.SetActive (false);
				m_btnSkins.interactable = false;
				m_btnHats.interactable = true;
				m_btnParachutes.interactable = true;
				m_charPlace.gameObject.SetActive (true);
				m_parachute.gameObject.SetActive (false);
				// Re-applies the stored hat, so a hat that was only being previewed is removed
				// when the player leaves the hats tab.
				OnPressSelectHat (Core.LocalStorage.Instance.m_hatId);
				// Forces Update to redraw the vehicle preview and its buy/select buttons on the
				// next frame.
				m_oldSelectId = -1;
				StartAnimCamera ();
				m_root.ChangePreviewTank (m_root.SelectedVehicle);
				break;
			case EPage.HATS:
				m_skinPage.gameObject.SetActive(false);
				m_hatPage.gameObject.SetActive(true);
				m_patachutPage.gameObject.SetActive (false);
				m_btnSkins.interactable = true;
				m_btnHats.interactable = false;
				m_btnParachutes.interactable = true;
				m_charPlace.gameObject.SetActive (true);
				m_parachute.gameObject.SetActive (false);
				OnPressSelectHat (Core.LocalStorage.Instance.m_hatId);
				StartAnimCamera ();
				m_root.ChangePreviewTank (m_root.SelectedVehicle);
				break;
			case EPage.PATACHUTES:
				m_skinPage.gameObject.SetActive(false);
				m_hatPage.gameObject.SetActive(false);
				m_patachutPage.gameObject.SetActive (true);
				m_btnSkins.interactable = true;
				m_btnHats.interactable = true;
				m_btnParachutes.interactable = false;
				// The parachute tab hides the character model and shows the parachute model in its
				// place.
				m_charPlace.gameObject.SetActive (false);
				m_parachute.gameObject.SetActive (true);
				// A negative stored parachute id is clamped to 0, because the id is used directly
				// as an index into the parachute texture array.
				OnPressSelectParachute (Mathf.Max (Core.LocalStorage.Instance.m_parachuteId, 0));
				StartAnimCamera ();
				m_root.ChangePreviewTank (m_root.SelectedVehicle);
				break;
			}
		}

		public void StartAnimCamera()
		{
			// The camera coroutine never ends by itself, so the running one is stopped before a
			// new one starts. This keeps two coroutines from fighting over the camera.
			StopAllCoroutines ();
			// StartCoroutine cannot run on an inactive object, so when this is called while the
			// view is hidden (for example from OnDisable) the camera is left alone.
			if (gameObject.activeInHierarchy) {
				StartCoroutine (AnimCameraTarget ());
			}
		}

		IEnumerator AnimCameraTarget()
		{
			UnityEngine.Vector3 targetPos = m_startCameraPos;
			if (m_page == EPage.HATS) {
				targetPos = new UnityEngine.Vector3 (0, 0, -10);
			}
			while (true) {
				// Each frame the camera covers a 10·deltaTime share of the remaining distance. At
				// 60 fps that is about 1/6 per frame, so the move slows as it nears the target and
				// never quite reaches it.
				m_camera.transform.localPosition = UnityEngine.Vector3.Lerp(m_camera.transform.localPosition, targetPos, Time.deltaTime*10);
				yield return null;
			}
		}

		/// <summary>
		/// Buys the previewed hat. is_hard_price 0 is checked against Golds and 1 against Money; if
		/// the player cannot afford it, the money dialog opens under m_root instead.
		/// </summary>
		public void TryBuySelectedHat() {
			StaticData.custom_item Record = StaticDb.Instance.custom_item [m_selectCustomItemId];
			if (Record.is_hard_price.Value == 0 && Record.price.Value > RcClient.Instance.Rc.Golds) {
				Transform dlg = Transform.Instantiate (m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
			if (Record.is_hard_price.Value == 1 && Record.price.Value > RcClient.Instance.Rc.Money) {
				Transform dlg = Transform.Instantiate (m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
			// The buy button is hidden while the request is pending. On success the callback saves
			// the hat as the one in use and reports the purchase to analytics.
			m_buyButton.gameObject.SetActive (false);
			Cl2Rc_TryBuyCustomItem.SendRequest (RcClient.Instance.Rc, Record.id.Value, delegate(IOperationHandler handler, EOpRet retCode) {
				var Handler = handler as Cl2Rc_TryBuyCustomItem.Handler;
				if(Handler.Response.m_success){
					Core.LocalStorage.Instance.m_hatId = m_selectCustomItemId;
					Core.LocalStorage.Instance.Save ();
					Utils.Analytics.AnalyticsManager.Instance.OnBuyHat(Record.name.Value, Record.price.Value,  Record.is_hard_price.Value != 0, Utils.IAP.IsVipUser());
				}
			});
		}

		/// <summary>
		/// Does the same as TryBuySelectedHat for parachutes, but saves the result to the parachute
		/// slot in LocalStorage.
		/// </summary>
		public void TryBuySelectedParachute() {
			StaticData.custom_item Record = StaticDb.Instance.custom_item [m_selectCustomItemId];
			if (Record.is_hard_price.Value == 0 && Record.price.Value > RcClient.Instance.Rc.Golds) {
				Transform dlg = Transform.Instantiate (m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
			if (Record.is_hard_price.Value == 1 && Record.price.Value > RcClient.Instance.Rc.Money) {
				Transform dlg = Transform.Instantiate (m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
			m_buyButton.gameObject.SetActive (false);
			Cl2Rc_TryBuyCustomItem.SendRequest (RcClient.Instance.Rc, Record.id.Value, delegate(IOperationHandler handler, EOpRet retCode) {
				var Handler = handler as Cl2Rc_TryBuyCustomItem.Handler;
				if(Handler.Response.m_success){
					Core.LocalStorage.Instance.m_parachuteId = m_selectCustomItemId;
					Core.LocalStorage.Instance.Save ();
					Utils.Analytics.AnalyticsManager.Instance.OnBuyParachute(Record.name.Value, Record.price.Value,  Record.is_hard_price.Value != 0, Utils.IAP.IsVipUser());
				}
			});
		}

		/// <summary>
		/// Routes the buy request by tab. Only the skins tab reaches the vehicle purchase below.
		/// </summary>
		public void TryBuySelected() {
			if (m_page == EPage.PATACHUTES) {
				TryBuySelectedParachute ();
				return;
			}
			if (m_page == EPage.HATS) {
				TryBuySelectedHat ();
				return;
			}
			StaticData.vehicle Record = StaticDb.Instance.vehicle [m_selectVehicleId];
			if (Record.is_hard_price.Value == 0 && Record.price.Value > RcClient.Instance.Rc.Golds) {
				Transform dlg = Transform.Instantiate (m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
			if (Record.is_hard_price.Value == 1 && Record.price.Value > RcClient.Instance.Rc.Money) {
				Transform dlg = Transform.Instantiate (m_buyMoneyDlgPref);
				dlg.SetParent(m_root.transform,false);
				return;
			}
			m_buyButton.gameObject.SetActive (false);
			// OnPressSelectCurrVehicle runs inside the callback and reads m_page as it is when the
			// response arrives. The bought vehicle therefore becomes the selected one only if the
			// skins tab is still open.
			RcClient.Instance.Rc.TryBuyVehicle (Record.id.Value, "", "", "", delegate(IOperationHandler handler, EOpRet retCode) {
				var Handler = handler as TryBuyVehicle.Handler;
				if(Handler.Response.m_bSuccess){
					OnPressSelectCurrVehicle();

					var answersData = new System.Collections.Generic.Dictionary<string, object>();
					// Sends the same purchase event to two analytics services: Fabric Answers gets
					// the tank name and level, and Unity Analytics also gets both balances.
					answersData.Add("name", StaticDb.Instance.vehicle[Handler.Response.m_iVehicleId].name.Value);
					answersData.Add("user_level", Core.Game.Xp2LevelId(RcClient.Instance.Rc.Xp).ToString());
					Fabric.Answers.Answers.LogCustom("BuyTank",answersData);

					var analyticsData = new System.Collections.Generic.Dictionary<string, object>();
					analyticsData.Add("name", StaticDb.Instance.vehicle[Handler.Response.m_iVehicleId].name.Value);
					analyticsData.Add("user_level", Core.Game.Xp2LevelId(RcClient.Instance.Rc.Xp).ToString());
					analyticsData.Add("money", RcClient.Instance.Rc.Money);
					analyticsData.Add("golds", RcClient.Instance.Rc.Golds);
					UnityEngine.Analytics.Analytics.CustomEvent("BuyTank", analyticsData);
				}
			});
		}

		void Start () {
			// The rest position is captured before OpenPage starts the camera animation, because
			// the non-hats tabs animate toward it.
			m_startCameraPos = m_camera.transform.localPosition;
			m_selectVehicleId = m_root.SelectedVehicle;
			if (m_showVehicleId >= 0) m_selectVehicleId = m_showVehicleId;
			// Copies the material so that swapping parachute textures changes only this preview
			// and not the shared material asset.
			m_parachuteMaterial = new Material (m_parachuteMaterial);
			m_parachute.GetComponent<Renderer> ().material = m_parachuteMaterial;
			OpenPage (EPage.SKINS);
		}

		void OnDisable() {
			// Leaves the view in its skins state for next time. The camera is snapped back here
			// because no coroutine can start while the object is disabled.
			OpenPage (EPage.SKINS);
			m_camera.transform.localPosition = m_startCameraPos;
		}

		public void ShowVehicle(int vehicleId)
		{
			m_selectVehicleId = vehicleId;
			m_showVehicleId = vehicleId;
		}

		/// <summary>
		/// A vehicle counts as owned when any item in the player's inventory has its vehicle_id.
		/// </summary>
		public bool IsActive(int iDbVhicleId) {
			foreach (StaticData.item Item in RcClient.Instance.Rc.Items) {
				if(Item.vehicle_id.Value == iDbVhicleId)
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Moves to the next id and wraps at the dictionary's count. For example, with 5 vehicles,
		/// id 4 goes to 5 and then wraps to 0. An id missing from the table restarts at 0, so the
		/// next press lands on 1.
		/// </summary>
		public void OnPressNext()
		{
			if(!StaticDb.Instance.vehicle.ContainsKey(m_selectVehicleId))
			{
				m_selectVehicleId= 0;
			}
				
			m_selectVehicleId++;
			if (m_selectVehicleId >= StaticDb.Instance.vehicle.Count)
			{
				m_selectVehicleId= 0;
			}
		}

		/// <summary>
		/// Moves the other way: 0 wraps to Count-1, and an unknown id is treated as 0 and then
		/// wraps to Count-1.
		/// </summary>
		public void OnPressBack()
		{
			if(!StaticDb.Instance.vehicle.ContainsKey(m_selectVehicleId))
			{
				m_selectVehicleId= 0;
			}

			m_selectVehicleId--;
			if (m_selectVehicleId < 0)
			{
				m_selectVehicleId= StaticDb.Instance.vehicle.Count-1;
			}
		}

		public void OnPressSelectHat(int id)
		{
			m_selectCustomItemId = id;
			// A negative id takes off the hat and returns without changing the buy/select buttons.
			if (id < 0) {
				m_root.CurrVehicleView.SetHat (-1);
				return;
			}
			// An id missing from the item table hides both buttons and leaves the preview
			// unchanged.
			if (!StaticDb.Instance.custom_item.ContainsKey (id)) {
				m_buyButton.gameObject.SetActive (false);
				m_selectButton.gameObject.SetActive (false);

				
				return;
			}
			var Record = StaticDb.Instance.custom_item[id];
			if (RcClient.Instance.Rc.IsHaveCustomItem (id)) {
				m_buyButton.gameObject.SetActive (false);
				m_selectButton.gameObject.SetActive (true);
			} else {
				m_buyButton.gameObject.SetActive (true);
				m_selectButton.gameObject.SetActive (false);
				m_buyPrice.text = Record.price.Value.ToString ();
				m_buyPriceHardIcon.gameObject.SetActive (Record.is_hard_price.Value == 1);
				m_buyPriceSoftIcon.gameObject.SetActive (Record.is_hard_price.Value == 0);
			}
			m_root.CurrVehicleView.SetHat(id);
		}

		public void OnPressSelectParachute(int id)
		{
			m_selectCustomItemId = id;
			// The texture is applied before the table lookup, so ids with no custom_item record,
			// such as a default parachute, can still be previewed and selected.
			m_parachuteMaterial.SetTexture ("_MainTex",LevelObjects.Factory.Instance.m_parachuteTextures[id]);
			if (!StaticDb.Instance.custom_item.ContainsKey (id)) {
				m_buyButton.gameObject.SetActive (false);
				if (Core.LocalStorage.Instance.m_parachuteId == id) {
					m_selectButton.gameObject.SetActive (false);
				} else {
					m_selectButton.gameObject.SetActive (true);
				}
				
				
				return;
			}
			var Record = StaticDb.Instance.custom_item[id];
			if (RcClient.Instance.Rc.IsHaveCustomItem (id)) {
				m_buyButton.gameObject.SetActive (false);
				m_selectButton.gameObject.SetActive (true);
			} else {
				m_buyButton.gameObject.SetActive (true);
				m_selectButton.gameObject.SetActive (false);
				m_buyPrice.text = Record.price.Value.ToString ();
				m_buyPriceHardIcon.gameObject.SetActive (Record.is_hard_price.Value == 1);
				m_buyPriceSoftIcon.gameObject.SetActive (Record.is_hard_price.Value == 0);
			}
		}
		
		/// <summary>
		/// On the hats and parachutes tabs, the select button is recomputed every frame: it is
		/// hidden only when the previewed id equals the one stored in LocalStorage.
		/// </summary>
		void Update()
		{
			if (m_page == EPage.PATACHUTES) {
				if (Core.LocalStorage.Instance.m_parachuteId == m_selectCustomItemId) {
					m_selectButton.gameObject.SetActive (false);
				} else {
					m_selectButton.gameObject.SetActive (true);
				}
				return;
			}
			if (m_page == EPage.HATS) {
				if (Core.LocalStorage.Instance.m_hatId == m_selectCustomItemId) {
					m_selectButton.gameObject.SetActive (false);
				} else {
					m_selectButton.gameObject.SetActive (true);
				}
				return;
			}
			if (m_selectVehicleId != m_oldSelectId)
			{
				if (!StaticDb.Instance.vehicle.ContainsKey(m_selectVehicleId))
				{
					// An unknown vehicle id is replaced with the first key in the table. The
					// preview for that key is drawn on the next frame, through the m_oldSelectId
					// comparison.
					m_selectVehicleId= System.Linq.Enumerable.First(StaticDb.Instance.vehicle.Keys);
				}
				else
				{			

					m_root.ChangePreviewTank(m_selectVehicleId);
				}
				m_oldSelectId=m_selectVehicleId;
				
				if (IsActive(m_selectVehicleId))
				{
					m_selectButton.gameObject.SetActive(true);
					m_buyButton.gameObject.SetActive(false);
				}
				else
				{
					m_selectButton.gameObject.SetActive(false);
					m_buyButton.gameObject.SetActive(true);
					m_buyPrice.text = StaticDb.Instance.vehicle[m_selectVehicleId].price.Value.ToString();
					m_buyPriceHardIcon.gameObject.SetActive(StaticDb.Instance.vehicle[m_selectVehicleId].is_hard_price.Value == 1);
					m_buyPriceSoftIcon.gameObject.SetActive(StaticDb.Instance.vehicle[m_selectVehicleId].is_hard_price.Value == 0);
				}
			}
			
			// Checked every frame on the skins tab: the vehicle that is already in use shows
			// neither a buy nor a select button.
			if (m_root.SelectedVehicle == m_selectVehicleId)
			{
				m_buyButton.gameObject.SetActive(false);
				m_selectButton.gameObject.SetActive(false);
			}
		}
	}
}
