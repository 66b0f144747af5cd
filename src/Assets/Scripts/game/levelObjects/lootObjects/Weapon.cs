/*
 * Shows a pickup weapon in the level and tracks when a Player enters or leaves its trigger. When
 * an item is attached, the weapon's view prefab is looked up in the factory by the record id and
 * spawned under m_pivot. Trigger enter and exit report this pickup to the touching Player. Detach
 * and destroy report it to the local player, so the pick-up area state is updated even without a
 * trigger exit.
 */
using UnityEngine;

namespace LevelObjects
{
	public class Weapon : ItemView
	{
		public Transform m_pivot;
		public MMO.DbProxy.StaticData.weapon Record
		{
			get
			{
				// Item must be a client weapon; for any other item the cast gives null and reading
				// DbRecord throws.
				MMO.Client.Unity.Items.Weapon i = Item as MMO.Client.Unity.Items.Weapon;
				return i.DbRecord;
			}
		}
		protected override void OnAttachItem()
		{
			MMO.Client.Unity.Items.Weapon item = Item as MMO.Client.Unity.Items.Weapon;
			Core.Weapon.WeaponView view = Core.Weapon.WeaponView.Instantiate(Factory.Instance.m_weapons[item.DbRecord.id.Value].m_viewPref);

			view.transform.parent = m_pivot;
			view.transform.localPosition = Vector3.zero;
			// The rotation comes from the prefab's own spawn angles, so each weapon model can sit
			// at its own angle on the pivot.
			view.transform.localRotation = Quaternion.Euler(
				view.m_spawnElerAngles.x,
				view.m_spawnElerAngles.y,
				view.m_spawnElerAngles.z);
			view.transform.localScale = Vector3.one;
		}

		protected override void OnDetachItem()
		{
			if (Core.Game.Instance.Rules.LocalPlayer == null)
				return;
			Core.Game.Instance.Rules.LocalPlayer.OnExitFromPickUpArea(this);
		}

		void OnDestroy()
		{
			if (Core.Game.Instance.Rules == null)
				return;
			if (Core.Game.Instance.Rules.LocalPlayer == null)
				return;
			Core.Game.Instance.Rules.LocalPlayer.OnExitFromPickUpArea(this);
		}

		void OnTriggerEnter(Collider col)
		{
			if (col == null)
				return;
			var pl = col.GetComponent<Player>();
			if (pl == null)
				return;

			pl.OnEnterToPickUpArea(this);
		}

		void OnTriggerExit(Collider col)
		{
			if (col == null)
				return;
			var pl = col.GetComponent<Player>();
			if (pl == null)
				return;

			pl.OnExitFromPickUpArea(this);
		}
	}

}
