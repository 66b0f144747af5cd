/*
 * Pressing exit closes the social dialog by deactivating its game object.
 */
using UnityEngine;
using MMO.Client.Unity.Operations;
using Reseption;
using MMO.Common;

namespace UI.Social
{
	public class SocialDlg : MonoBehaviour 
	{
		public void OnPressExit()
		{
			gameObject.SetActive(false);
		}
	}
}
