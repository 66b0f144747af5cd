/*
 * Runs the start screen up to login. Start waits until remote settings contain the key for the
 * login protocol id. If that protocol is not enabled, it shows the version-error dialog and stops.
 * Otherwise it sets the server address and connects, shows a server message, applies sound and
 * render settings, and listens for connection state. When the state becomes Connected, a login
 * request is sent with the stored access token. Success loads the hangar scene, a version error
 * shows the version dialog, and other failures reload this scene after two seconds.
 */
using System;
using UI.Clan;
using UnityEngine;
using MMO.Client.Unity.Operations;
using System.Collections;
using Core;
using Reseption;
using MMO.Client.Unity.Reseption;

namespace UI
{
	public class StartScreen : MonoBehaviour 
	{
		/// <summary>
		/// Returns the locally stored access token. The first time it is empty, a new GUID is
		/// created and local storage is saved, so later launches reuse the same value.
		/// </summary>
		public string AccessToken
		{
			get
			{
				if(string.IsNullOrEmpty(LocalStorage.Instance.m_accessToken))
				{
					LocalStorage.Instance.m_accessToken = System.Guid.NewGuid().ToString();
					LocalStorage.Instance.Save();
				}

				return LocalStorage.Instance.m_accessToken; 
			}
		}

		public Transform m_wifiErrorDlg;
		public Transform m_versionErrorDlg;
		public UnityEngine.UI.Text m_serverWorksText;

		string m_debugGuid = string.Empty;

		/// <summary>
		/// If already connected, runs the Connected handling directly so that a login is sent.
		/// Otherwise it starts connecting, and a failed Connect call reloads the scene.
		/// </summary>
		public void Login()
		{
			if(RcClient.Instance.ConnectState == ERcConnectState.Connected)
			{
				RcClient_OnChangeConnectState(ERcConnectState.Connected);
			}
			else if(!RcClient.Instance.Connect())
			{
				OnPressRefrash();
			}
		}

		public void OnPressRefrash()
		{
			Application.LoadLevel(Application.loadedLevelName);
		}

		public void OnPressUpdate()
		{
			string url = RemoteSettings.GetString("UpdateLink", "https://play.google.com/store/apps/details?id=com.example.game");
			Application.OpenURL(url);
			Application.LoadLevel(Application.loadedLevelName);
		}

		/// <summary>
		/// Polls every 0.1 s until the protocol key exists in remote settings. Nothing else on this
		/// screen runs before that.
		/// </summary>
		private System.Collections.IEnumerator Start()
		{
			while(!RemoteSettings.HasKey("Protocol_" + MMO.Common.Operations.Login.PROTOCOL_ID))
			{
				yield return new WaitForSeconds(0.1f);
			}

			m_wifiErrorDlg.gameObject.SetActive(false);
			m_versionErrorDlg.gameObject.SetActive(false);

			// A missing or false value means this client's protocol is not accepted. The version
			// dialog stays up and startup ends here.
			bool ActiveProtocol = RemoteSettings.GetBool("Protocol_" + MMO.Common.Operations.Login.PROTOCOL_ID, false);

			if(!ActiveProtocol)
			{
				m_versionErrorDlg.gameObject.SetActive(true);
				yield break;
			}

			CheckRouter();
			CheckMessage();

			GameSettings.ApplySound();
			GameSettings.ApplyRenderQuality();
			
			RcClient.Instance.OnChangeConnectState += RcClient_OnChangeConnectState;

			EntryPoint.AppEntry.Instance.EnableSound = true;			
		}

		private void OnDestroy()
		{
			RcClient.Instance.OnChangeConnectState -= RcClient_OnChangeConnectState;
		}

		private void RcClient_OnChangeConnectState (ERcConnectState state)
		{
			switch(state)
			{
				case ERcConnectState.Connected:
					MMO.Client.Unity.Operations.Login.SendRequest(Reseption.RcClient.Instance.Rc, AccessToken, new System.Action<MMO.Common.IOperationHandler, MMO.Common.EOpRet>(this.Login_Response));
				break;

				case ERcConnectState.Connecting:
				break;

				case ERcConnectState.Disconnected:
				break;
			}
		}

		/// <summary>
		/// Login counts as successful only when the operation returns Success and the response type
		/// is Ok. Server-full and unlisted errors retry by reloading the scene after 2 s, and a
		/// version error shows the version dialog. Each failure is also logged with the return code
		/// and the internet reachability.
		/// </summary>
		private void Login_Response (MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
		{
			Login.Handler login = handler as Login.Handler;

			if(retCode == MMO.Common.EOpRet.Success && login.Response.m_eLoginType == MMO.Common.Operations.ELoginType.Ok)
			{
				UnityEngine.Debug.Log("Login SUCCESS");
				Application.LoadLevel("MechAngar");
			}
			else
			{
				UnityEngine.Debug.Log("Login FAULED, code:" + retCode.ToString());

				if(login.Response.m_eLoginType == MMO.Common.Operations.ELoginType.ErrorServerFull)
				{
					Invoke("OnPressRefrash", 2.0f);
				}
				else if(login.Response.m_eLoginType == MMO.Common.Operations.ELoginType.ErrorVersion)
				{
					m_versionErrorDlg.gameObject.SetActive(true);	
				}
				else
				{
					Invoke("OnPressRefrash", 2.0f);
				}

				Fabric.Answers.Answers.LogLogin("guest", false , new System.Collections.Generic.Dictionary<string, object>(){{"error", retCode.ToString()},{"internet", Application.internetReachability.ToString()}});
			}
		}

		/// <summary>
		/// The server address comes from a remote-settings key built from the app version, with a
		/// built-in default when that key is absent. Connecting starts right after.
		/// </summary>
		private void CheckRouter()
		{
			Reseption.RcClient.Settings.ServerAddress = RemoteSettings.GetString("Server_v" + Application.version, "game01.example:5041");
			Login();
		}
		
		/// <summary>
		/// The remote message replaces the screen text only when it is longer than two characters,
		/// so the one-character default leaves the text unchanged.
		/// </summary>
		private void CheckMessage()
		{
			string message = RemoteSettings.GetString("Message2", "!");
			if(message.Length>2)
			{
				m_serverWorksText.text = message;	
			}
		}
	}
}
