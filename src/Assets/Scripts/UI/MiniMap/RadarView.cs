/*
 * Keeps radar markers for nearby players on a UI panel. Every 0.3 s, UpdateRadar places a friend
 * or enemy marker for each player within 200 units of the local player and removes markers that no
 * longer qualify. Every second, ClearUpRadar destroys the marker of a player the network game no
 * longer knows. OnEnable starts both coroutines, and they share the marker cache keyed by player
 * id.
 */
using UnityEngine;
using System.Collections;
using MMO.Client.Unity;
using System.Collections.Generic;
using MMO.Common;
using Core;

namespace UI.MiniMap
{
	public class RadarView : MonoBehaviour
	{
		public RectTransform m_friendPref;
		public RectTransform m_enamyPref;
		public LayerMask m_layerMask;
		public RectTransform m_elementsRoot;
		public float m_size;

		/// <summary>
		/// One marker per player id, created on first use by GetElement.
		/// </summary>
		Dictionary<int, RectTransform> m_cash = new Dictionary<int, RectTransform>();
		
		
		RectTransform GetElement(int itemId, RectTransform pref)
		{
			RectTransform ret = null;
			if(!m_cash.TryGetValue(itemId, out ret))
			{
				ret = GameObject.Instantiate(pref);
				ret.SetParent(m_elementsRoot, false);
				m_cash.Add(itemId, ret);
			}
			
			return ret;
		}
		
		
		void OnEnable()
		{
			StartCoroutine(UpdateRadar());
			StartCoroutine(ClearUpRadar());
		}

		IEnumerator ClearUpRadar()
		{
			while(true)
			{
				yield return new WaitForSeconds(1);
				
				foreach(var element in m_cash)
				{
					Item item;
					if(! NetGame.Instance.TryGetItem(EItemType.Player, element.Key , out item))
					{
						Destroy(element.Value.gameObject);
						m_cash.Remove(element.Key);
						// Stops after one removal because the dictionary cannot change while it is
						// enumerated; other stale markers go on later passes, one per second.
						break;
					}
				}
			}
		}

		IEnumerator UpdateRadar()
		{
			while(true)
			{
				yield return new WaitForSeconds(0.3f);
				
				if(Game.Instance.NetGame.Items == null || !Game.Instance.NetGame.Items.ContainsKey(EItemType.Player))
					continue;
				
				foreach(var item in Game.Instance.NetGame.Items[EItemType.Player])
				{
					bool isViseble = false;

					// Server AI players and players on team 0 or below get no marker.
					if(item.Value.IsServerAiUser)
						continue;
					
					if(item.Value.Team <= 0)
						continue;

					if(item.Value.State == EItemStates.Normal)
					{
						Vector3 direction = (item.Value.Position - Game.Instance.LocalPlayerPos);
						float distance = direction.sqrMagnitude;

						// Comparing the squared distance with 200 squared avoids a square root.
						if(distance < 200*200)
						{
							RectTransform element = null;

							if(item.Value.Team == Game.Instance.Rules.LocalPlayer.Item.Team)
								element = GetElement(item.Value.Id, m_friendPref);
							else
								element = GetElement(item.Value.Id, m_enamyPref);

							// Scales the offset so that 200 units reach m_size: an offset of (30,
							// 0, 40) with m_size 100 gives (15, 0, 20). The next line moves z into
							// y, giving (15, 20, 0).
							element.localPosition = direction.normalized * m_size * direction.magnitude / 200;

								element.localPosition = new Vector3(element.localPosition.x, element.localPosition.z, 0);
							
							isViseble = true;
						}
					}
					
					if(! isViseble)
					{
						if(m_cash.ContainsKey(item.Value.Id))
						{
							Destroy(m_cash[item.Value.Id].gameObject);
							m_cash.Remove(item.Value.Id);
						}
					}
				}
			}
		}
		
		
		
		
	}
}
