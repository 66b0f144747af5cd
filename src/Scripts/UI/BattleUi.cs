/*
 * Drives the in-battle HUD. Start subscribes to Game events and auto-attack setting changes,
 * starts ping sampling and waits for the local player before showing in-game controls. OnDestroy
 * removes those subscriptions and finishes any recording still running. Update flashes a blood
 * overlay on HP drops, and damage info turns a marker toward the attacker. Rules events refresh
 * the timer and alive count, and the player's result hides the HUD, opens the final dialog and
 * reports analytics.
 */
using System.Collections;
using UnityEngine;
using LevelObjects;
using UnityEngine.UI;
using MMO.Client.Unity;
using System.Collections.Generic;
using UI;
using MMO.Common.World.Rules;
using MMO.Client.Unity.Space;
using Core;
using MMO.Client.Unity.Operations;
using MMO.Common.NetData;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.World.Rules;
using MMO.Client.Unity.CameraModes;
using Utils;
using EntryPoint;
using Common;
using System;
using MMO.DbProxy.StaticData;
using MMO.Common.Operations;


namespace UI.Battle
{
	public class BattleUi : MonoBehaviour
	{
		public GameFinalDlg		m_finalDlgPref;
		public Button			m_videorecordBtn;
		public BattleMenuDlg	m_battleMenu;
		public Text				m_textPing;
		public Text				m_roundTime;
		public Text				m_aliveCount;
		public Text				m_killsCount;
		public Transform		m_gameControlls;
		public Transform		m_airControlls;
		public Transform		m_map;
		public Transform		m_inGameGui;
		public Image			m_blood;
		public Transform		m_attackButton;
		public Transform		m_reticle;
		public Transform		m_sniperReticle;
		public Image			m_bloodTarget;
		public Transform		m_connectionLostDlg;
		public Image			m_autoAttackDisable;
		public Image			m_autoAttackEnable;
		public RespTimeDlg		m_respTimeDlg;

		// The seconds that the dead player waits until the server spawns it again.
		const int				RESPAWN_SECONDS = 5;

		int						m_iGoldsForEveryplay = 0;

		/// <summary>
		/// The last HP fraction seen. Starting at 1 (full health) makes the first drop of more than
		/// 0.01 flash the overlay.
		/// </summary>
		float					m_oldPlayerHp = 1;
		float					m_fStartBattleTime = 0;

		/// <summary>
		/// Sum of the ping samples taken every 0.5 s by UpdatePingTime; m_iMaxPing holds the
		/// highest sample and is reported as "maxping" in the BattleEnd event.
		/// </summary>
		int						m_iAccumPing = 0;
		int						m_iMaxPing = 0;

		int						m_iAccumFps = 0;
		int						m_iMinFps = 0;


		/// <summary>
		/// Time.time at the moment recording starts; a second press stops the recording only after
		/// 20 seconds.
		/// </summary>
		float					m_recordStartTime = 0;

		/// <summary>
		/// Handles to the running fades, kept so that a new hit restarts the fade instead of
		/// running two fades on the same image.
		/// </summary>
		Coroutine				m_animBlood = null;
		Coroutine				m_animBloodTarget = null;

		/// <summary>
		/// Null until OnPlayerGameResult runs, so a recording stopped in OnDestroy before a result
		/// arrives gets the default metadata.
		/// </summary>
		PlayerGameResult		m_gameResult;
		
		
		
		public void	OnShowBattleMenu()
		{
			// The back-reference must be set before the menu is used, because its exit button
			// calls DumpStats on this HUD.
			m_battleMenu.BattleUi = this;
			m_battleMenu.gameObject.SetActive( true );
		}


		/// <summary>
		/// The first press starts recording and the blinking button. Later presses stop and share
		/// the recording only once more than 20 s have passed; earlier presses do nothing.
		/// </summary>
		public void OnPressVideorecordBtn()
		{
			if (  Everyplay.IsSupported() && Everyplay.IsRecordingSupported() )
			{
				
				if ( false == Everyplay.IsRecording() )
				{
					m_recordStartTime = Time.time;
					Everyplay.StartRecording();
					
					StartCoroutine( AnimateRecBtn() );
				}
				else
				{
					if ( true == Everyplay.IsRecording()
					     &&
					     Time.time - m_recordStartTime > 20 )
					{
						DumpEveryplay( null );
					}
				}
			}
		}


		IEnumerator AnimateRecBtn()
		{
			Color tmpColor = m_videorecordBtn.image.color;

			// Recording is checked only after a full red/original cycle, so the blinking ends up
			// to one second after the recording stops. The original color is then restored.
			while ( true)
			{
				yield return new WaitForSeconds( 0.5f );
				m_videorecordBtn.image.color = Color.red;
				yield return new WaitForSeconds( 0.5f );
				m_videorecordBtn.image.color = tmpColor;

				if ( false == Everyplay.IsRecording() )
					break;
			}
			m_videorecordBtn.image.color = tmpColor;

		}

		void Start()
		{
			// The in-game GUI stays hidden until OnLocalPlayerConnected shows it.
			AppEntry.Instance.EnableSound = false;
			m_inGameGui.gameObject.SetActive( false );


			m_fStartBattleTime = Time.time;

			Application.targetFrameRate = 60;

			Game.Instance.OnGameEndResult += OnGameEndResult;
			Game.Instance.OnLocalPlayerDeath += OnLocalPlayerDeath;
			
			Game.Instance.OnConnectPlayer += OnConnectPlayer;
			Game.Instance.OnGameRulesEvent += OnGameRulesEvent;
			Game.Instance.onPlayerGameResult += OnPlayerGameResult;

			StartCoroutine( UpdatePingTime() );
			
			Camera.main.depthTextureMode = DepthTextureMode.None;


			UnityEngine.Analytics.Analytics.CustomEvent("BattleStart", new Dictionary<string, object>
			                      {
				{ "ping", Game.Instance.NetGame.PingTime }
				
			});

			Game.Instance.WaitPlayerConnected( (localPlayer)=>
	                {
		                OnLocalPlayerConnected( localPlayer );
	                }  );
			
			// The attack button appears only when auto-attack is off. The two indicator images
			// show the current mode, and OnChangeAutoAttack repeats this on every change.
			m_attackButton.gameObject.SetActive( false == GameSettings.AutoAttackEnable );
			m_autoAttackDisable.gameObject.SetActive( false == GameSettings.AutoAttackEnable );
			m_autoAttackEnable.gameObject.SetActive( GameSettings.AutoAttackEnable );


			GameSettings.onChangeAutoAttack += OnChangeAutoAttack;
			Game.Instance.OnConnectingResult += OnConnectingResult;
		}

		/// <summary>
		/// Only a failed connection is handled: the last server is logged and the connection-lost
		/// dialog is shown. A true value is ignored.
		/// </summary>
		void OnConnectingResult(bool connect)
		{
			if ( false == connect )
			{
				Utils.Analytics.AnalyticsManager.Instance.OnDisconnectFromBattle(Game.Instance.NetGame.LastServer);
				m_connectionLostDlg.gameObject.SetActive( true );
			}
		}

		public void OnPressGameExit()
		{
			Application.LoadLevel( "Start" );
			// RcClient may be absent at this point, so disconnecting happens only when an instance
			// exists.
			if ( Reseption.RcClient.Instance != null)
			{
                Reseption.RcClient.Instance.Disconnect();
			}
		}

		void OnChangeAutoAttack()
		{
			m_attackButton.gameObject.SetActive( false == GameSettings.AutoAttackEnable );
			m_autoAttackDisable.gameObject.SetActive( false == GameSettings.AutoAttackEnable );
			m_autoAttackEnable.gameObject.SetActive( GameSettings.AutoAttackEnable );
		}

		/// <summary>
		/// Hooks kill-count updates and shows the ground controls and in-game GUI once the local
		/// player exists.
		/// </summary>
		void	OnLocalPlayerConnected( Item localPlayer )
		{
			localPlayer.PropertyChanged += Item_LocalPlayetPropChanged;
			
			m_gameControlls.gameObject.SetActive( true );
			m_airControlls.gameObject.SetActive( false );
			
			m_inGameGui.gameObject.SetActive( true );	
		}
		
		public void		OnCreatePlayer( Player pl )
		{
			// After this call, every active-weapon change of this player refreshes the reticles.
			pl.onChangeActiveWeapon += OnLPChangeActiveWeapon;
		}
		
		/// <summary>
		/// Only the kills property is handled. The item must be an AvatarItem, or the cast yields
		/// null.
		/// </summary>
		void	Item_LocalPlayetPropChanged( Item item, string property, object value )
		{
			if (  property == CTF.Property_ItemKills )
			{
				var avatar = item as AvatarItem;
				m_killsCount.text = avatar.KillsStats.ToString();
			}
		}
		
		void OnLPChangeActiveWeapon()
		{
			// A reticle zoom above 1 marks a scoped weapon. For a scoped weapon, first-person mode
			// shows the sniper reticle and sniper camera, while third-person mode keeps the normal
			// reticle. Camera3d may be null, so it is checked before use.
			if ( null != Game.Instance.Rules.LocalPlayer.ActiveWeapon && Game.Instance.Rules.LocalPlayer.ActiveWeapon.WeaponRecord.reticle_zoom.Value > 1 )
			{
				m_reticle.gameObject.SetActive( !Game.Instance.Rules.LocalPlayer.FPSCamMode );
				m_sniperReticle.gameObject.SetActive( Game.Instance.Rules.LocalPlayer.FPSCamMode );
				if ( Game.Instance.Rules.LocalPlayer.Camera3d != null)
		        {
			        Game.Instance.Rules.LocalPlayer.Camera3d.SetSniperMode( Game.Instance.Rules.LocalPlayer.FPSCamMode );
		        }
			}
			else
			{
				m_reticle.gameObject.SetActive( true );
				m_sniperReticle.gameObject.SetActive( false );
				if ( Game.Instance.Rules.LocalPlayer.Camera3d != null)
		        {
			        Game.Instance.Rules.LocalPlayer.Camera3d.SetSniperMode( false );
		        }
			}
		}
		

		void Update()
		{
			// U hides the whole HUD, and Escape opens the battle menu.
			if ( Input.GetKeyDown( KeyCode.U ) )
			{
				gameObject.SetActive( false );
			}
			if ( Input.GetKeyDown( KeyCode.Escape ) )
				OnShowBattleMenu();
			
			if (  Game.Instance.Rules != null
			    && Game.Instance.Rules.LocalPlayer != null )
			{
				// The overlay shows only on a drop of more than 0.01. Smaller drops leave the
				// baseline unchanged, so they add up: going 1.0 → 0.995 → 0.985 triggers on the
				// second step. A rise resets the baseline at once, so damage after healing is
				// measured from the healed value.
				if (m_oldPlayerHp - Game.Instance.Rules.LocalPlayer.HpProgress > 0.01f )
				{
					m_oldPlayerHp = Game.Instance.Rules.LocalPlayer.HpProgress;
					m_blood.gameObject.SetActive( true );
					
					if ( null != m_animBlood )
						StopCoroutine( m_animBlood );
					
					m_animBlood = StartCoroutine( AnimBlood() );
					
				}
				else
				if ( Game.Instance.Rules.LocalPlayer.HpProgress > m_oldPlayerHp )
				{
					m_oldPlayerHp = Game.Instance.Rules.LocalPlayer.HpProgress;
				}
			}
		}
		
		IEnumerator AnimBlood()
		{
			// Alpha falls by 0.05 every 0.05 s, which is about 20 steps or roughly one second,
			// then the image is hidden.
			float a = 1;
			
			m_blood.color = new Color( m_blood.color.r, m_blood.color.g, m_blood.color.b, a );
			while ( true )
			{
				yield return new WaitForSeconds( 0.05f );
				a -= 0.05f;
				
				if (  a < 0 )
				{
					m_blood.gameObject.SetActive( false );
					break;
				}
				
				m_blood.color = new Color( m_blood.color.r, m_blood.color.g, m_blood.color.b, a );
				m_blood.gameObject.SetActive( true );
				
			}
		}
		

		
		void OnLocalPlayerDeath()
		{
			m_respTimeDlg.gameObject.SetActive( true );
			// Starts the respawn countdown at RESPAWN_SECONDS.
			m_respTimeDlg.ShowTimer( RESPAWN_SECONDS );
		}
		
		void	OnDestroy()
		{
			// Delegates built with new compare equal to those added in Start for the same target
			// and method, so each removal matches its subscription.
			Game.Instance.OnConnectPlayer         -= new System.Action<MMO.Client.Unity.Item>(OnConnectPlayer);
			Game.Instance.OnLocalPlayerDeath      -= new System.Action(OnLocalPlayerDeath);
			Game.Instance.OnGameEndResult         -= new System.Action<int, List<MMO.Client.Unity.World.Rules.PlayerInfo>>(OnGameEndResult);
			Game.Instance.OnGameRulesEvent        -= new System.Action<int, Hashtable>(OnGameRulesEvent);
			Game.Instance.onPlayerGameResult      -= new System.Action<MMO.Common.NetData.PlayerGameResult>(OnPlayerGameResult);
			Game.Instance.OnConnectingResult      -= new System.Action<bool>(OnConnectingResult);

			GameSettings.onChangeAutoAttack -= OnChangeAutoAttack;

			// Stops a recording that is still running, attaching the final result if one arrived.
			DumpEveryplay( m_gameResult );
		}
		
		void OnPlayerGameResult(PlayerGameResult result)
		{
			// Stats are dumped before the result replaces m_gameResult and the HUD is hidden.
			DumpStats();
			
			m_gameResult = result;
			m_inGameGui.gameObject.SetActive( false );
			
			var finalDlg =  Instantiate( m_finalDlgPref );
			finalDlg.transform.SetParent(transform, false );
			finalDlg.Init( m_gameResult );


			int iPlayerId = Game.Instance.NetGame.Avatar.Id;

			UnityEngine.Analytics.Analytics.CustomEvent("BattleEnd", new Dictionary<string, object>
			                      {
				{ "maxping", m_iMaxPing },
				{ "xp", result.m_addXp },
				{ "golds", result.m_addGolds },
				{ "money", result.m_addMoney },
				{ "kills", result.m_kills },
				{ "rank", result.m_place }
				
			});


			// Zeroes the held joystick inputs so that sprint, jump, attack and move do not stay
			// applied after the battle ends.
			Utils.Joystick.Joystick.SetValue( "sprint", Vector4.zero );
			Utils.Joystick.Joystick.SetValue( "jump", Vector4.zero );
			Utils.Joystick.Joystick.SetValue( "attack", Vector4.zero );
			Utils.Joystick.Joystick.SetValue( "move", Vector4.zero );
		}
		
		void		OnConnectPlayer( Item item )
		{
			
		}
		
		IEnumerator UpdateFrameTime()
		{
			m_iAccumFps = (int)(1.0f/Time.deltaTime);
			m_iMinFps = m_iAccumFps;
			
			while ( true)
			{
				yield return new WaitForSeconds( 0.5f );
				
				int iFps = (int)(1.0f/Time.deltaTime);
				
				m_iAccumFps += iFps;
				
				if ( iFps < m_iMinFps )
				{
					m_iMinFps = iFps;
				}
				
			}
		}
		
		IEnumerator UpdatePingTime()
		{
			m_iMaxPing = Game.Instance.NetGame.PingTime;
			m_iAccumPing = Game.Instance.NetGame.PingTime;
			
			while ( true)
			{
				yield return new WaitForSeconds( 0.5f );
				
				// The fps figure comes from the current frame's deltaTime, not an average; for
				// example, a deltaTime of 0.02 shows "fps:50".
				m_textPing.text = "Ping: " + Game.Instance.NetGame.PingTime.ToString()
					+ "ms | fps:" + ( (int)(1.0f/Time.deltaTime )).ToString();
				m_iAccumPing += Game.Instance.NetGame.PingTime;
				
				if ( Game.Instance.NetGame.PingTime > m_iMaxPing )
				{
					m_iMaxPing = Game.Instance.NetGame.PingTime;
				}
				
			}
		}
		
		public void DumpStats()
		{
			float fTime = Time.time - m_fStartBattleTime;
			float fAccumPingSecond = (float)m_iAccumPing*2.0f/fTime;
			
			float fAccumFPSSecond = (float)m_iAccumFps*2.0f/fTime;

		}
		
		
		/// <summary>
		/// Acts only while recording. It writes default metadata (zero rewards and kills, rank
		/// 100), overwrites those values from the result when one is given, then stops the
		/// recording and opens the sharing modal.
		/// </summary>
		public static void DumpEveryplay(PlayerGameResult result)
		{
			if ( Everyplay.IsRecording() )
			{
				Everyplay.SetMetadata("xp", 0 );
				Everyplay.SetMetadata("golds", 0 );
				Everyplay.SetMetadata("silver", 0 );
				Everyplay.SetMetadata("kills", 0 );
				Everyplay.SetMetadata("rank", 100 );
				Everyplay.SetMetadata("name", Reseption.RcClient.Instance.Rc.UserName );
				if (  null != result )
				{
					Everyplay.SetMetadata("xp", result.m_addXp );
					Everyplay.SetMetadata("golds", result.m_addGolds );
					Everyplay.SetMetadata("silver", result.m_addMoney );
					Everyplay.SetMetadata("kills", result.m_kills );
					Everyplay.SetMetadata("rank", result.m_place );
				}

				Everyplay.StopRecording();

				Everyplay.ShowSharingModal();
			}
		}

		/// <summary>
		/// Each event type is checked independently. A Hashtable returns null for a missing key,
		/// and the as-cast gives null for a non-int value, so a bad payload leaves the UI
		/// unchanged.
		/// </summary>
		void	OnGameRulesEvent(int iEvent, Hashtable param )
		{
			if ( iEvent == (int)GameRulesEvent.GRE_SYNK_TIME )
			{
				int? iTime = param["timer"] as int?;
				
				if ( iTime != null )
				{
					m_roundTime.text = Time2Str( iTime.Value );
					m_roundTime.gameObject.SetActive( true );
				}					
			}

			if ( iEvent == (int)GameRulesEvent.GRE_RESULT )
			{
				m_roundTime.gameObject.SetActive( false );
			}

			if ( iEvent == (int)GameRulesEvent.GRE_SYNK_ALIVE_PLAYERS )
			{
				int? iAlive = param["alive"] as int?;
				
				if ( iAlive != null )
				{
					m_aliveCount.text = iAlive.ToString();
				}					
			}
		}

		public void		OnShowAirControlls()
		{
			m_gameControlls.gameObject.SetActive( false );
			m_airControlls.gameObject.SetActive( false );
		}

		/// <summary>
		/// Swaps the ground controls for the air controls; OnPressJumpFromAir swaps them back.
		/// </summary>
		public void		SetCanJump()
		{
			m_gameControlls.gameObject.SetActive( false );
			m_airControlls.gameObject.SetActive( true );
		}

		public void		OnHoldSprintBtn()
		{

			// Set while the button is held; OnPlayerGameResult clears it.
			Utils.Joystick.Joystick.SetValue( "sprint", Vector4.one );

		}

		public void		OnPressReload()
		{
			// With no active weapon, nothing is sent. Otherwise the reload request carries the
			// weapon id and its slot type.
			if ( null == Game.Instance.Rules.LocalPlayer.ActiveWeapon )
				return;

			Cl2Sv_ChangeWeaponState.SendRequest( NetGame.Instance,
				Game.Instance.Rules.LocalPlayer.ActiveWeapon.Id,
				(byte)Game.Instance.Rules.LocalPlayer.ActiveWeapon.Slot.Type,
			                                    EWeaponState.WS_RELOAD, null );
		}

		public void		OnPressJumpFromAir()
		{
			if ( !m_gameControlls.gameObject.activeInHierarchy )
			{
				m_gameControlls.gameObject.SetActive( true );
				m_airControlls.gameObject.SetActive( false );
			}
			
			// The jump is sent as a rules event with an empty parameter map.
			Cl2Sv_SendGameRulesEvent.SendRequest( NetGame.Instance,
			                                     (byte)EWeaponInput.WI_JUMP, 
			                                     new Dictionary<string, string>() );	
		}
		

		public void		OnChangeViewBtn()
		{
			Game.Instance.Rules.LocalPlayer.OnChangeViewMode();
			// The sniper reticle depends on FPSCamMode, so the reticles are refreshed after the
			// view mode changes.
			OnLPChangeActiveWeapon();
		}


		public void	OnPressShowMap()
		{
			m_map.gameObject.SetActive( true );
		}

		public void		OnPressAutoAttack()
		{
			// The value is 0 when the key is missing, so the first press stores 1. The same
			// flipped value goes under both keys before saving and applying.
			int iValue = PlayerPrefs.GetInt(GameSettings.PlayerPrefs_AutoAttack, 0);
			
			iValue = 1 - iValue;
			
			PlayerPrefs.SetInt(GameSettings.PlayerPrefs_AutoAttack, iValue );
			
			PlayerPrefs.SetInt("OptionsDlg"+GameSettings.PlayerPrefs_AutoAttack, iValue );
			
			PlayerPrefs.Save();
			
			GameSettings.ApplyAutoAttack();

		}

		public void		OnHoldJumpBtn()
		{
			Utils.Joystick.Joystick.SetValue( "jump", Vector4.one );

		}

		public void		OnPlayerDamageInfo(Item caster, EChunks chunk)
		{
			if ( null == caster )
				return;

			m_bloodTarget.gameObject.SetActive( true );
						
			Vector3 from = Core.Game.Instance.Rules.LocalPlayer.transform.forward;
			// Both vectors are flattened to the XZ plane, and the cross product's Y sign picks the
			// turn direction. For example, an attacker directly behind gives an angle of 0, so the
			// marker rotation is 180; an attacker directly ahead gives 180, so the rotation is 0.
			Vector3 to = ( Core.Game.Instance.Rules.LocalPlayer.transform.position - caster.Position ).normalized;
			//project to XZ
			from.y = 0;
			to.y = 0;
			//angle to rotate
			float angle = 0;
			if ( Vector3.Dot( Vector3.Cross(from, to), Vector3.up ) > 0 )	//reverse angle if cross follows up direction
				angle = 1;
			else
				angle = -1;
			
			m_bloodTarget.transform.rotation = Quaternion.Euler( 0 ,0 , 180-angle* Vector3.Angle( from, to) );

			if ( null != m_animBloodTarget )
				StopCoroutine( m_animBloodTarget );
			
			m_animBloodTarget = StartCoroutine( AnimateBloodTarget() );
		}

		IEnumerator AnimateBloodTarget()
		{
			// The color is set before alpha drops by deltaTime each frame, so the fade lasts about
			// one second of play time before the image is hidden.
			float a = 1;
			while ( true )
			{
				yield return null;
				m_bloodTarget.color = new Color( m_bloodTarget.color.r, m_bloodTarget.color.g, m_bloodTarget.color.b, a );
				a -= Time.deltaTime;

				if ( a < 0 )
					break;
			}
			
			m_bloodTarget.gameObject.SetActive( false );	
		}

		/// <summary>
		/// Formats seconds as h:mm:ss, or as m:ss below an hour. Minutes are zero-padded only when
		/// hours are present: 3725 → hh 1, remainder 125 → mi 2, ss 5 → "1:02:05"; 125 → "2:05"; 45
		/// → "0:45".
		/// </summary>
		public string Time2Str(int iTime)
		{
			int ss= 0;
			int mi = 0;
			int hh = 0;

			int iTimeTmp = iTime;

			if ( iTimeTmp >= 3600 )
			{
				hh = iTimeTmp/3600;
				iTimeTmp = iTimeTmp %3600;
			}

			if ( iTimeTmp >= 60 )
			{
				mi = iTimeTmp / 60;
				iTimeTmp = iTimeTmp %60;
			}

			ss = iTimeTmp;

			string strRet = string.Empty;

			if ( hh > 0 )
			{
				strRet =  hh.ToString()+":";
			}

			if ( mi < 10 && hh > 0 )
			{
				strRet = strRet + "0" + mi.ToString() +":";
			}
			else
			{
				strRet = strRet + mi.ToString() +":";
			}

			if ( ss < 10 )
			{
				strRet = strRet + "0" + ss.ToString();
			}
			else
			{
				strRet = strRet + ss.ToString();
			}
			return strRet;
		}


		void	OnGameEndResult(int iWinnerTeam, List<MMO.Client.Unity.World.Rules.PlayerInfo> arInfo )
		{
		}
	}
}
