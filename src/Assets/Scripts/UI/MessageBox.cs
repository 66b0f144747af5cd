/*
 * Sizes a background strip every frame to the number of active message children, and hides it when
 * none are active.
 */
using UnityEngine;

namespace UI
{
	public class MessageBox : MonoBehaviour
	{
		public RectTransform m_bg;
		public Transform m_messages;

		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
			int visibleCount = 0;
			for(int i=0;i<m_messages.childCount;i++)
			{
				if(m_messages.GetChild(i).gameObject.activeInHierarchy)
					visibleCount++;
			}
			
			if(visibleCount == 0)
			{
				m_bg.gameObject.SetActive(false);
			}
			else
			{
				m_bg.gameObject.SetActive(true);
				
				// The width is 164 per visible message plus 60, so three messages give 552; the
				// height is kept.
				m_bg.sizeDelta = new Vector2(164 * visibleCount + 60,  m_bg.sizeDelta.y);
			}
		}
	}
}
