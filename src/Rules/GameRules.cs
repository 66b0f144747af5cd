/*
 * Base class for game modes. On Start it registers itself as the game's current rules and calls
 * Init; each frame it forwards to OnUpdate; on destroy it clears the registration. Subclasses
 * override Init, OnUpdate and the player and event hooks, and damage info is passed on to the
 * battle canvas.
 */
using MMO.Client.Unity;
using System;
using System.Collections;
using System.Runtime;
using System.Xml.Serialization;
using UI;
using UI.Battle;
using UI.MiniMap;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Rules
{
	public class GameRules : MonoBehaviour
	{
		public View m_miniMap;
		public BattleUi m_canvas;
		public RectTransform m_lablesRoot;
		public Map m_map;

		public LevelObjects.Player LocalPlayer { get; private set; }
		public Map Map{get{return m_map;}}

		public Action onChangeLocalPlayerTeam;

		public View MiniMap
		{
			get
			{
				return m_miniMap;
			}
		}

		public bool HaveEnamyTeam
		{
			get
			{
				return false;
			}
		}

		void Start()
		{
			Core.Game.Instance.Rules = this;

			Init();
		}

		void OnDestroy()
		{
			Core.Game.Instance.Rules = null;
		}

		void Update()
		{
			OnUpdate();
		}

		protected virtual void Init()
		{}

		protected virtual void OnUpdate()
		{}

		public virtual void OnCreatePlayer(LevelObjects.Player pl)
		{
			// The player passed in becomes LocalPlayer, and each call replaces the previous one.
			LocalPlayer = pl;
			m_canvas.OnCreatePlayer(pl);
		}
		public virtual void OnGameRulerEvent(int iEventId, System.Collections.Hashtable param) {}

		public void OnPlayerDamageInfo(MMO.Client.Unity.Item caster, MMO.DbProxy.StaticData.EChunks chunk)
		{
			m_canvas.OnPlayerDamageInfo(caster, chunk);
		}

		public virtual void OnCangePlayerTeam(LevelObjects.Player pl, int iNewTeam)
		{
			// Subscribers run before the minimap switches team, and the minimap step is skipped
			// when no minimap is assigned.
			if (onChangeLocalPlayerTeam != null)
				onChangeLocalPlayerTeam();


			if( MiniMap )
			{
				MiniMap.SetTeam(iNewTeam);
			}
		}

	}
}
