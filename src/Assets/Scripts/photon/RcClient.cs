/*
 * A lazily created singleton that wraps the reception connection. Init builds an Rc from the
 * shared static Settings and a UDP peer. Connect starts Rc on that peer, and OnUpdate must be
 * called regularly to pump Rc. Callbacks pass the current state to OnChangeConnectState, and a
 * disconnect loads the "Start" scene.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;
using MMO.Client.Unity;

namespace Reseption
{
	public class RcClient : IRcListener
	{
		private MMO.Client.Unity.Reseption.Rc m_rc;
		private Peer m_peer;

		public Action<MMO.Client.Unity.Reseption.ERcConnectState> OnChangeConnectState;

		public static Core.GameSettings Settings = new Core.GameSettings();
		#region singleton
		private static RcClient s_rc;
		public static RcClient Instance
		{
			get
			{
				if (s_rc == null)
				{
					s_rc = new RcClient();
					s_rc.Init();
				}
				return s_rc;
			}
			set
			{
				// Assigning any value drops the instance, so the next read of Instance builds and
				// initializes a new client.
				s_rc = null;
			}
		}
		#endregion
		public MMO.Client.Unity.Reseption.ERcConnectState ConnectState
		{
			get
			{
				return m_rc.ConnectState;
			}
		}

		public MMO.Client.Unity.Reseption.Rc Rc
		{
			get
			{
				return m_rc;
			}
		}

		public void Init()
		{
			m_rc = new MMO.Client.Unity.Reseption.Rc(this, Settings);

			{
				// A remote boolean, keyed by the application version and defaulting to false,
				// selects PeerLocalServer instead of the plain Peer.
				bool appleReview = UnityEngine.RemoteSettings.GetBool("AppleReviewMode_v" + UnityEngine.Application.version, false);
				if (appleReview)
				{
					m_peer = new MMO.Client.Unity.LocalGame.PeerLocalServer(m_rc, ConnectionProtocol.Udp, true);
				}
				else
				{
					m_peer = new Peer(m_rc, ConnectionProtocol.Udp, true);
				}
			}
		}

		public void OnUpdate()
		{
			m_rc.Update();
		}

		public bool Connect()
		{
			UnityEngine.Debug.Log(string.Format("Start connecting to <{0}>", Settings.ServerAddress));

			bool bStarted = m_rc.Init(m_peer);

			// Listeners are called right after the start, before OnConnect, with whatever state Rc
			// reports at that moment.
			if (OnChangeConnectState != null)
				OnChangeConnectState(ConnectState);
			return bStarted;
		}

		public void OnConnect()
		{
			UnityEngine.Debug.Log("Connected to reseption.");

			if (OnChangeConnectState != null)
				OnChangeConnectState(ConnectState);
		}
		public void Disconnect()
		{
			m_peer.Disconnect();
		}
		public void OnDisconnect(StatusCode returnCode)
		{
			UnityEngine.Debug.Log("Disconnect from reseption. Code:" + returnCode.ToString());

			if (OnChangeConnectState != null)
				OnChangeConnectState(ConnectState);

			Application.LoadLevel("Start");
		}

		public void OnLogining(int iAccountId, string strToken)
		{ }
	}
}
