/*
 * Handles rules event 2, the game start. It spawns the aircraft between the event's start and
 * target positions, then moves each remote player to a stacked spot. It puts every player that has
 * a Unity object into parachute mode and finally shows the air controls on the battle canvas.
 */
using UnityEngine;
using System.Collections;
using LevelObjects;
namespace Rules
{
	public class Deathmatch : GameRules
	{
		
		public LevelObjects.Aircraft m_aircraftPref;

		protected override void Init()
		{
		}

		protected override void OnUpdate() { }

		public override void OnGameRulerEvent(int iEventId, Hashtable param)
		{
			if (iEventId == 2)
			{
				UnityEngine.Debug.Log("EVENT: MMO.Common.World.Rules.CTF.EEvents.ON_START_GAME");
				MMO.Common.Mathv.Vec3 startPos = param["startpos"] as MMO.Common.Mathv.Vec3;
				MMO.Common.Mathv.Vec3 targetPos = param["targetpos"] as MMO.Common.Mathv.Vec3;

				LevelObjects.Aircraft aircraft = LevelObjects.Aircraft.Instantiate(m_aircraftPref);
				aircraft.Init(new Vector3(startPos.x, startPos.y, startPos.z), new Vector3(targetPos.x, targetPos.y, targetPos.z));

				// Remote players are placed at x 1000 at heights 200, 300, 400 and so on, one step
				// per player; the local player keeps its position.
				float delta = 200.0f;
				foreach (var item in Core.Game.Instance.NetGame.Items[MMO.Common.EItemType.ITEM_PLAYER])
				{
					// An exception for one player is logged as a warning, and the loop goes on
					// with the next player.
					try
					{
						Core.ItemUserData data = item.Value.UserData as Core.ItemUserData;
						if (data != null && data.m_unityObject != null)
						{
							LevelObjects.ItemView player = data.m_unityObject.GetComponent<ItemView>();
							if(!item.Value.IsMine)
							{
								player.transform.position = new Vector3(1000f, delta, 0f);
								delta += 100f;
							}
							player.SetParachuteMode(true);
						}
					}
					catch (System.Exception e)
					{
						Debug.LogWarning(e.Message);
					}
				}

				UI.Battle.BattleUi battle = m_canvas.GetComponent<UI.Battle.BattleUi>();
				battle.OnShowAirControlls();
			}
		}
	}
}
