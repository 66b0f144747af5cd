/*
 * Holds scene references for a vehicle selection list: its scroll content and element prefab,
 * action buttons, price and stat readouts, and dialogs. It also keeps private state for the
 * current selection, an audio source and the elements created for the list.
 */
using UnityEngine;
using System.Collections.Generic;
using MMO.Common.NetData;
using MMO.Client.Unity.Operations;
using Reseption;
using UnityEngine.UI;
using UI.MainMenu;
using MMO.Client.Unity.AppEntry;
using MMO.Common;
using MMO.Client.Unity.Items;
using Core;
using Core.Menu.Actions;

namespace UI 
{
	public class VehicleList : MonoBehaviour
	{
		public RectTransform m_content;
		public VehicleListElement m_elementPrefab;
		public SelectCharacterScreen m_root;
		public UnityEngine.UI.Button m_startBtn;
		public UnityEngine.UI.Button m_buyBtn;
		public UnityEngine.UI.Text m_tankPrice;
		public Transform m_processingScreen;
		public Material m_disableMat;
		public ScrollRect m_rect;
		public Transform m_buyMoneyDlgPref;
		public Button m_readyBtn;
		public Button m_notReadyBtn;
		public Button m_startGroupBtn;
		public Transform m_ready;
		/// <summary>
		/// Fill bar and value text pairs for four vehicle stats: hit points, speed, attack speed
		/// and damage.
		/// </summary>
		public Image m_rpHpFill;
		public Text  m_rpHpValue;
		public Image m_rpSpeedFill;
		public Text  m_rpSpeedValue;
		public Image m_rpAttackSpeedFill;
		public Text  m_rpAttackSpeedValue;
		public Image m_rpDamageFill;
		public Text  m_rpDamageValue;
		public Transform m_messagesView;
		/// <summary>
		/// Element currently selected; null until one is assigned.
		/// </summary>
		VehicleListElement m_currentSelected;

		AudioSource m_audio;

		/// <summary>
		/// Elements created for the list; starts empty.
		/// </summary>
		List<VehicleListElement> m_arList = new List<VehicleListElement>();		
	}
}
