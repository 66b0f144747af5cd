/*
 * Toggles this object's camera between a game framing at orthographic size 31 with quality
 * refreshed and a battle framing at size 38 with the quality projector hidden.
 */
using UnityEngine;


namespace LevelObjects
{
	/// <summary>
	/// Переключатель режима камеры(Game/Battle)
	/// </summary>
	public class TacticsCameraSwitcher : MonoBehaviour
	{
		public bool m_gameMode = true;

		public TacticsCameraSwitcher()
		{
		}
		/// <summary>
		/// Переключить режим камеры
		/// </summary>
		public void SwitchMode()
		{
			m_gameMode = !m_gameMode;
			Camera cam = this.GetComponent<Camera>();
			if (m_gameMode)
			{
				CameraQualityCheck cam_quality_param = cam.GetComponent<CameraQualityCheck>();
				cam_quality_param.UpdateQuality();
				cam.orthographicSize = 31;
				// The near clip plane is set only in game mode; battle mode keeps the last value.
				cam.nearClipPlane = -5;
				cam.farClipPlane = 75;
			}
			else
			{
				CameraQualityCheck cam_quality_param = cam.GetComponent<CameraQualityCheck>();
				cam_quality_param.m_projector.gameObject.SetActive(false);
				cam.orthographicSize = 38;
				cam.farClipPlane = 75;
			}
		}


	}
}
