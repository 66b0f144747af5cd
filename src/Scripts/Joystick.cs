#if UNITY_IOS || UNITY_ANDROID || UNITY_IPHONE
#define MOBILE_INPUT
#endif

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;


namespace Utils.Joystick
{
	public class Joystick : Button
	{
		public Image m_stick;
		public string m_name;
		public bool m_bReturn;
		public float m_ZThreshold;
		public bool m_bZBorder;

		private int m_iPointerId;
		private bool m_bDown = false;
		private float m_fSize;
		private bool m_bLookUpPointer;

		private static Dictionary<string, Vector4> s_Values = new Dictionary<string, Vector4>();
		public static Vector4 GetValue(string name)
		{
			Vector4 val;
			if (s_Values.TryGetValue(name, out val))
			{
				return val;
			}
			return Vector4.zero;
		}

		public static void SetValue(string name, Vector4 val)
		{
			if (s_Values.ContainsKey(name))
			{
				s_Values[name] = val;
			}
			else
			{
				s_Values.Add(name, val);
			}
		}

		public bool IsUsing
		{
			get { return m_bDown; }
		}

		public Vector3 Value { get; private set; }

		public override void OnPointerDown(PointerEventData eventData)
		{
			bool bZ = false;
			if (!m_bZBorder)
			{
				if ((transform.position - (Vector3)eventData.position).magnitude / m_fSize < m_ZThreshold)
				{
					bZ = true;
				}
			}
			m_bDown = true;
			if (!bZ)
			{
				if (!m_bReturn)
				{
					m_stick.transform.position = eventData.position;
				}
				else
				{
					m_stick.transform.position = eventData.position;
					m_stick.transform.localPosition = m_stick.transform.localPosition.normalized * m_fSize;

				}
			}
			m_iPointerId = eventData.pointerId;
			m_bLookUpPointer = false;
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			if (m_bReturn)
			{
				return;
			}
			base.OnPointerDown(eventData);
			m_bLookUpPointer = true;
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			if (m_iPointerId == eventData.pointerId)
			{
				OnEndInteract();
			}
		}

		protected override void Start()
		{
			base.Start();

			// Size
			RectTransform r = transform as RectTransform;
			RectTransform rs = m_stick.transform as RectTransform;
			Vector2 buttonSize = r.sizeDelta;
			Vector2 imageSize = rs.sizeDelta;
			m_fSize = buttonSize.magnitude * 0.5f - imageSize.magnitude * 0.25f;

			// register value
			if (!s_Values.ContainsKey(m_name))
			{
				s_Values.Add(m_name, Value);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			OnEndInteract();
		}

		private void OnEndInteract()
		{
			m_bDown = false;
			if (m_bReturn)
			{
				m_stick.transform.localPosition = new Vector3(0f, 0f);
			}
			m_bLookUpPointer = false;
		}

		public void Update()
		{
			if (m_bDown)
			{
				Vector3 point = Vector3.zero;
				if (m_iPointerId == -1)
				{
					point = Input.mousePosition;
				}
				else
				{
					foreach (var item in Input.touches)
					{
						if (item.fingerId == m_iPointerId)
						{
							point = item.position;
						}
					}
				}

				bool bZ = false;
				if (!m_bZBorder)
				{
					if ((transform.position - point).magnitude / m_fSize < m_ZThreshold)
					{
						bZ = true;
					}
				}
				if (!bZ)
				{
					m_stick.transform.position = point;
					if (m_bReturn)
					{
						if (m_stick.transform.localPosition.magnitude > m_fSize)
						{
							m_stick.transform.localPosition = m_stick.transform.localPosition.normalized * m_fSize;
						}
						Value = m_stick.transform.localPosition.normalized * (m_stick.transform.localPosition.magnitude / m_fSize);
					}
					else
					{
						m_stick.transform.localPosition = m_stick.transform.localPosition.normalized * m_fSize;
						Value = m_stick.transform.localPosition.normalized * m_fSize;
					}
				}

				if (m_bZBorder)
				{
					if (Value.magnitude > m_ZThreshold)
					{
						Value = new Vector3(Value.x, Value.y, 1);
					}
					else
					{
						Value = new Vector3(Value.x, Value.y, 0);
					}
				}
				else if (!m_bZBorder && bZ)
				{
					Value = new Vector3(Value.x, Value.y, 1);
				}
				else
				{
					Value = new Vector3(Value.x, Value.y, 0);
				}
			}
			else
			{
				if (m_bReturn)
				{
					Value = Vector3.zero;
				}
				else
				{
					Value = new Vector3(Value.x, Value.y, 0);
				}
			}
			s_Values[m_name] = Value;
		}
	}
}
