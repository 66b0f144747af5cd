/*
 * Opens a new copy of the options dialog prefab on each press of this object's button.
 */
using UnityEngine;
using UnityEngine.UI;
using MMO.Client.Unity.Services;
using Core;

namespace UI
{
	[RequireComponent(typeof(ButtonContentAnimator))]
	public class OptionsBtn : MonoBehaviour
	{
		public OptionsDlg m_options;
		
		// Use this for initialization
		void Start ()
		{
			GetComponent<Button>().onClick.AddListener(OnPress);
		}

		void OnPress()
		{
			GameObject.Instantiate(m_options);
		}
	}
}
