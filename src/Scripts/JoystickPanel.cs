/*
 * Lets the player reposition a linked Joystick or use the panel as a tap area. In edit mode a
 * press moves the joystick there and saves its local position in PlayerPrefs, and Start restores
 * it. With tap control on, each frame publishes the held pointer's screen position under m_strName
 * in Joystick's shared value table.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Utils.Joystick
{
	public class JoystickPanel : Button
	{
		public Joystick m_joystick;
		public string m_strName;
		public bool m_bTapControll = false;

		private bool m_bEdit = false;
		private Vector2 m_value;
		private int m_iPointerId;
		private bool m_bDown = false;

		public void SwitchEditMode()
		{
			m_bEdit = !m_bEdit;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!m_bEdit)
			{
				if (m_bTapControll)
				{
					m_value = eventData.position;
					m_iPointerId = eventData.pointerId;
					m_bDown = true;
				}
				return;
			}
			// A held joystick is left where it is, so an ongoing drag is not moved; the keys match
			// those read in Start.
			if (m_joystick.IsUsing == false)
			{
				m_joystick.transform.position = eventData.position;
				PlayerPrefs.SetFloat("Joystick1." + m_strName + ".x", m_joystick.transform.localPosition.x);
				PlayerPrefs.SetFloat("Joystick1." + m_strName + ".y", m_joystick.transform.localPosition.y);
				PlayerPrefs.Save();
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
		}

		public override void OnPointerExit(PointerEventData eventData)
		{

		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			m_bDown = false;
		}

		protected override void Start()
		{
			base.Start();
			Vector2 pos = new Vector2();
			// The joystick's current local position is the default when nothing has been saved
			// yet.
			pos.x = PlayerPrefs.GetFloat("Joystick1." + m_strName + ".x", m_joystick.transform.localPosition.x);
			pos.y = PlayerPrefs.GetFloat("Joystick1." + m_strName + ".y", m_joystick.transform.localPosition.y);
			m_joystick.transform.localPosition = pos;
		}

		public void Update()
		{
			if (!m_bTapControll)
			{
				return;
			}
			// Starting from the stored value keeps the last x and y after release; only z drops to
			// 0.
			Vector4 val = Joystick.GetValue(m_strName);
			if (m_bDown)
			{
				if (m_iPointerId == -1)
				{
					val = Input.mousePosition;
				}
				else
				{
					foreach (var item in Input.touches)
					{
						if (item.fingerId == m_iPointerId)
						{
							val = item.position;
						}
					}
				}
				val.z = 1;
			}
			else
			{
				val.z = 0;
			}
			// Joystick.Update stores Vector3 values, which convert to a w of 0, so -1 marks this
			// entry as a tap position.
			val.w = -1;
			Joystick.SetValue(m_strName, val);
		}
	}
}
