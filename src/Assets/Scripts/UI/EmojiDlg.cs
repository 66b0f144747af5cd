/*
 * Toggles an emoji panel from a button whose color shows the open, closed or locked state. Start
 * hides the panel and gives each EmojiItemView under it, inactive ones included, a back-reference
 * to this dialog. Lock blocks opening for four seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Common.Operations;
using MMO.DbProxy.StaticData;

namespace UI
{
	public class EmojiDlg : MonoBehaviour
	{
		public Transform			m_content;
		public EmojiItemView		m_emojiItemPref;
		public Transform			m_dialogView;

		public Image				m_btnImage;
		public Color 				m_openBtnColor;
		public Color 				m_closeBtnColor;
		public Color				m_lockBtnColor;

		bool m_lock = false;

		public void	CloseDlg()
		{
			m_dialogView.gameObject.SetActive( false );

			// The panel was just deactivated, so this resolves to the closed color.
			m_btnImage.color = m_dialogView.gameObject.activeInHierarchy ? m_openBtnColor : m_closeBtnColor;
		}
		
		public void	OnPressOpenDlg()
		{
			if ( m_lock )
				return;

			m_dialogView.gameObject.SetActive( !m_dialogView.gameObject.activeInHierarchy );

			m_btnImage.color = m_dialogView.gameObject.activeInHierarchy ? m_openBtnColor : m_closeBtnColor;
		}

		public void Lock()
		{
			m_btnImage.color = m_lockBtnColor;
			m_lock = true;
			// Invoke finds the method by its string name, so renaming UnLock silently stops the
			// unlock.
			Invoke("UnLock", 4);
		}

		void UnLock()
		{
			m_lock = false;
			m_btnImage.color = m_closeBtnColor;
		}

		void	Start()
		{
			m_dialogView.gameObject.SetActive( false );

			var list = m_dialogView.GetComponentsInChildren<EmojiItemView>(true);

			foreach( var item in list )
			{
				item.Owner = this;
			}

			m_btnImage.color = m_closeBtnColor;
		}
	}
}
