/*
 * Draws minimap tiles for registered SimpleElement objects. Each element gets one UI instance from
 * the prefab indexed by its tile type, placed on the layer matching its layer id and tinted by its
 * color. Enable and disable show or hide that instance, and destroy removes the instance and its
 * entry. SetPos turns a world position into a map cell and then a UI offset, mirrored for team 1,
 * and SetTeam reapplies it to every tile.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using EntryPoint;

namespace UI.MiniMap
{
	public class TileInfo
	{
		public RectTransform m_element;
	}
	
	public class View : MonoBehaviour
	{
		public RectTransform[] m_arPrefabs;
		public RectTransform[] m_layers;
		public UnityEngine.UI.CanvasScaler m_scaler;
		public int m_iCellSize = 10;
		
		Dictionary<SimpleElement, TileInfo> m_arTiles = new Dictionary<SimpleElement, TileInfo>();
		int m_iTeam;
		
		public void OnEnableTile(SimpleElement tile)
		{
            TileInfo tileInfo;
			// A known tile only has its instance reactivated; a new tile is created and positioned
			// once.
			if(!m_arTiles.TryGetValue(tile, out tileInfo))
			{
				RectTransform rootTransform = GetComponent<RectTransform>();
				TileInfo newtileInfo = new TileInfo();
				m_arTiles.Add(tile, newtileInfo);

				int x = (int)(tile.transform.position.x / Game.Instance.Rules.Map.cellSize);
				int y = (int)(tile.transform.position.z / Game.Instance.Rules.Map.cellSize);

				newtileInfo.m_element = Instantiate(m_arPrefabs[(int)tile.m_eType]);
				newtileInfo.m_element.SetParent(m_layers[tile.m_iLayerId], false);
				newtileInfo.m_element.transform.localScale = Vector3.one;

				if(newtileInfo.m_element.GetComponent<UnityEngine.UI.Image>() != null)
					newtileInfo.m_element.GetComponent<UnityEngine.UI.Image>().color *= tile.m_color;
				
				SetPos(tile, newtileInfo);
			}
			else if(tileInfo.m_element != null)
				tileInfo.m_element.gameObject.SetActive(true);
		}
		

		public void OnDisableTile(SimpleElement tile)
		{
            TileInfo tileInfo;
			if(m_arTiles.TryGetValue(tile, out tileInfo) && tileInfo.m_element != null)
				tileInfo.m_element.gameObject.SetActive(false);
		}
		
		
		public void OnDestroyTile(SimpleElement tile)
		{
            TileInfo tileInfo;
            if (m_arTiles.TryGetValue(tile, out tileInfo) && tileInfo.m_element != null)
            {
                AppEntry.DestroyGameObject(tileInfo.m_element.gameObject, 0);                    
            }
            // The entry is dropped even when its instance is already gone.
            m_arTiles.Remove(tile);
        }
	
		
		public void SetTeam(int iTeam)
		{
			m_iTeam = iTeam;
			RebuildMap();
		}
		
		public void RebuildMap()
		{
			foreach(KeyValuePair<SimpleElement, TileInfo> tilePair in m_arTiles)
			{
				SetPos(tilePair.Key, tilePair.Value);
			}
		}

		public void UpdatePos(SimpleElement tile)
		{
			TileInfo tileInfo;
			if(m_arTiles.TryGetValue(tile, out tileInfo))
				SetPos(tile, tileInfo);
		}

		void SetPos(SimpleElement tile, TileInfo tileInfo)
		{
            int x = (int)(tile.transform.position.x / Game.Instance.Rules.Map.cellSize);
			int y = (int)(tile.transform.position.z / Game.Instance.Rules.Map.cellSize);
			
			{
				// For team 1 both cell axes are mirrored, so the map reads from the opposite side.
				if(m_iTeam == 1)
				{
					y = Game.Instance.Rules.Map.height - y - 1;
					x = Game.Instance.Rules.Map.width- x - 1;
				}

				// Cell x runs down and cell y runs right. With a map cell size of 2, world (10, 0,
				// 6) is cell (5, 3) and lands at (30, -50) for m_iCellSize 10; for team 1 on a 20
				// by 20 map it becomes cell (14, 16) at (160, -140).
				tileInfo.m_element.localPosition = new Vector3(y * m_iCellSize, -x * m_iCellSize, 0);
			}
		}
	}
}
