/*
 * Drives the visual model of a player vehicle: it swaps the hat on the head armor slot, hides or
 * shows the body, toggles child particle systems and finds weapon slots by type. SetHat and
 * HideBody share m_activeHat and m_defaultHats. A spawned hat hides the default pieces that fill
 * the same role (hat or mask), and HideBody applies the same rule again when it shows the body.
 * IsVisible gives the body renderer's on-screen state, or false when no renderer is assigned.
 */
using UnityEngine;

namespace LevelObjects
{
	public class TankView : MonoBehaviour
	{
		private Renderer m_viewRenderer;
		public bool IsVisible
		{
			get
			{
				if (m_bodyRenderer == null)
					return false;
				return m_bodyRenderer.isVisible;
			}
		}
		public Transform m_body;
		public Renderer m_bodyRenderer;
		public AudioClip m_audioMove;
		public Transform m_addBulletEffect;
		public Animator m_animator;
		public Core.Weapon.WeaponSlot[] m_weaponSlots;
		public Transform[] m_aimBones;
		public Core.Weapon.WeaponSlot m_activeWeapon;
		public Transform[] m_bodyView;
		public HatView[] m_defaultHats;

		private HatView m_activeHat;


		/// <summary>
		/// Returns true only for ARMOR_HEAD, and only while an active hat has m_isHat set.
		/// </summary>
		public bool IsOwerrideVisual(Core.Weapon.ESlotType slot)
		{
			if (slot == Core.Weapon.ESlotType.ARMOR_HEAD && m_activeHat != null && m_activeHat.m_isHat)
				return true;

			return false;
		}


		public void SetHat(int id)
		{
			// Ids at or beyond the factory hat table length are ignored. Zero or negative ids
			// remove the active hat and show every default hat again.
			if (id >= Factory.Instance.m_hats.Length)
				return;

			if (id <= 0)
			{
				if (m_activeHat != null) Destroy(m_activeHat.gameObject);
				m_activeHat = null;
				foreach (var h in m_defaultHats) h.gameObject.SetActive(true);
				return;
			}

			if (Factory.Instance.m_hats[id] == null)
				return;

			// The new hat is parented to the head armor slot. If no slot of that type exists,
			// GetWeaponSlot returns null and slot.transform throws.
			Core.Weapon.WeaponSlot slot = GetWeaponSlot((byte)Core.Weapon.ESlotType.ARMOR_HEAD);

			HatView view = Instantiate<HatView>(Factory.Instance.m_hats[id]);
			view.transform.parent = slot.transform;
			view.transform.localScale = Vector3.one;
			view.transform.localRotation = Quaternion.identity;
			view.transform.localPosition = Vector3.zero;
			if (m_activeHat != null)
			{
				Destroy(m_activeHat.gameObject);
				m_activeHat = null;
			}

			m_activeHat = view;

			// All default hats are shown first, then those sharing a role with the new hat are
			// hidden. For example, a new hat with only m_isMask set hides only the default masks.
			foreach (var h in m_defaultHats) h.gameObject.SetActive(true);


			foreach (var h in m_defaultHats)
			{
				if (h.m_isHat && m_activeHat.m_isHat)
					h.gameObject.SetActive(false);
				if (h.m_isMask && m_activeHat.m_isMask)
					h.gameObject.SetActive(false);
			}
		}

		public void HideBody(bool hide)
		{
			foreach (var b in m_bodyView)
			{
				b.gameObject.layer = hide ? 9 : 0;
				var component = b.GetComponent<SkinnedMeshRenderer>();
				m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			}
			foreach (var s in m_weaponSlots)
			{
				// Only the body and head armor slots follow the hide flag; other slots keep their
				// state.
				if (s.Type == Core.Weapon.ESlotType.ARMOR_BODY || s.Type == Core.Weapon.ESlotType.ARMOR_HEAD)
					s.gameObject.SetActive(hide ? false : true);
			}
			if (hide)
			{
				foreach (var h in m_defaultHats)
					h.gameObject.SetActive(false);
				if (m_activeHat != null)
					m_activeHat.gameObject.SetActive(false);
			}
			else
			{
				if (m_activeHat != null)
					m_activeHat.gameObject.SetActive(true);

				foreach (var h in m_defaultHats) h.gameObject.SetActive(true);

				foreach (var h in m_defaultHats)
				{
					if (m_activeHat != null && h.m_isHat && m_activeHat.m_isHat)
						h.gameObject.SetActive(false);
					if (m_activeHat != null && h.m_isMask && m_activeHat.m_isMask)
						h.gameObject.SetActive(false);
				}
			}
		}
		// Use this for initialization
		void Start()
		{
			m_viewRenderer = m_body.GetComponent<Renderer>();
		}

		public void EnableParticles(bool bEnable)
		{
			// Only direct children are checked, so particle systems deeper in the hierarchy stay
			// as they are.
			for (int i = 0; i < transform.childCount; i++)
			{
				ParticleSystem ps = transform.GetChild(i).GetComponent<ParticleSystem>();
				if (ps != null)
					ps.gameObject.SetActive(bEnable);
			}
		}

		public Core.Weapon.WeaponSlot GetWeaponSlot(int type)
		{
			foreach(var s in m_weaponSlots)
			{
				if ((int)s.Type == type)
					return s;
			}
			return null;
		}
	}
}
