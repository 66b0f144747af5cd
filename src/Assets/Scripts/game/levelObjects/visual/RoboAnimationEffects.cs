/*
 * Spawns a landing effect at the left or right leg when the walk handlers are called, and skips it
 * while the parent TankView body is off screen. Each effect is destroyed one second after it
 * spawns.
 */
using UnityEngine;

namespace LevelObjects.Visual
{
	public class RoboAnimationEffects : MonoBehaviour
	{

		public Transform m_legLandingEffectPref;
		public Transform m_Leg_R;
		public Transform m_Leg_L;

		private Renderer m_renderer;

		// Use this for initialization
		public void Start()
		{
			// Requires a TankView on the parent transform with m_body set; otherwise Start throws.
			TankView view = transform.parent.GetComponent<TankView>();

			m_renderer = view.m_body.GetComponent<Renderer>();
		}

		public void Walk_OnLegLandingL()
		{
			if (m_renderer.isVisible == false)
				return;
			Transform effect = Transform.Instantiate(m_legLandingEffectPref, m_Leg_L.position, Quaternion.identity);

			Destroy(effect.gameObject, 1.0f);
		}

		public void Walk_OnLegLandingR()
		{
			if (m_renderer.isVisible == false)
				return;

			Transform effect = Transform.Instantiate(m_legLandingEffectPref, m_Leg_R.position, Quaternion.identity);

			Destroy(effect.gameObject, 1.0f);
		}
	}
}
