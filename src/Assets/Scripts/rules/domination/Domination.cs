/*
 * When a player is created, builds two views for each DominationPoint under this object. One goes
 * under the label root, and the other, in UI mode, goes under the in-game UI panel.
 */
using UnityEngine;
using LevelObjects;
using MMO.Server.World.Objects;
using UI;
using UI.Battle;

namespace Rules
{
	public class Domination : GameRules
	{
		public RectTransform m_uiLableParant;

		public RectTransform m_dominationPointsParentInUi;

		public DominationPointView m_dominationPointsPref;

		protected override void Init()
		{}

		public override void OnCreatePlayer(Player pl)
		{
			// The base call stores the player as LocalPlayer and notifies the battle canvas before
			// the views are built.
			base.OnCreatePlayer(pl);

			DominationPoint[] points = GetComponentsInChildren<DominationPoint>();
			foreach (DominationPoint p in points)
			{
				DominationPointView v = DominationPointView.Instantiate(m_dominationPointsPref);
				v.DominationPoint = p;
				v.transform.SetParent(m_uiLableParant,false);

				DominationPointView vUi = DominationPointView.Instantiate(m_dominationPointsPref);
				vUi.DominationPoint = p;
				vUi.UiMode = true;
				vUi.transform.SetParent(m_dominationPointsParentInUi, false);
			}
		}

		protected override void OnUpdate() {}
	}
}
