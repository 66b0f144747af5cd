using UnityEngine;
using UnityEngine.UI;

#if !DISABLE_TMPRO
using TMPro;
#endif

using MMO.Server.World.Objects;

namespace UI
{
	public class DominationPointView : MonoBehaviour
	{
		public Color m_friendColor;
		public Color m_enamyColor;
		public Color m_neutralColor;
		public Transform m_arrow;
		public TextMeshProUGUI m_pointName;

		public Image m_bg;
		public Image m_progress;
		public float m_rad;

		public bool  UiMode{ get; set;}

		DominationPoint		m_domPoint;
		public DominationPoint DominationPoint
		{
			get
			{
				return m_domPoint;
			}

			set
			{
				m_domPoint = value;

				m_domPoint.onChangeCaptureProgress += OnChangeProgress;
				
				m_domPoint.onChangeTeam += OnChangeTeam;

				OnChangeProgress( m_domPoint.captureProgress );
				
				OnChangeTeam( m_domPoint.teamId );

				m_pointName.text = m_domPoint.m_name;
			}
		}

	
		void Start ()
		{
			if ( UiMode )
			{
				m_arrow.gameObject.SetActive( false );
			}

			Core.Game.Instance.WaitPlayerConnected( (item) =>
			                                       {	                        
				if ( MMO.Client.Unity.NetGame.Instance.Avatar.Team == m_domPoint.teamId )
				{
					m_progress.color = m_friendColor;
				}
				else
				if ( m_domPoint.teamId == 0 )
				{
					m_progress.color = m_neutralColor;
				}
				else
				{
					m_progress.color = m_enamyColor;
				}
			} );
		}	


		void OnChangeProgress(float progress)
		{
			if ( m_domPoint.teamId == 0 )
			{
				if ( MMO.Client.Unity.NetGame.Instance.Avatar.Team == m_domPoint.captureTeam)
				   {
						m_progress.color = m_friendColor;
				}
				else
				{
					m_progress.color = m_enamyColor;
				}
				
			}
			else
			{
				if ( MMO.Client.Unity.NetGame.Instance.Avatar.Team == m_domPoint.teamId )
					{	                        
	                         m_progress.color = m_friendColor;
	                     }
	                     else
	                     {
	                             m_progress.color = m_enamyColor;
	                     }


			}
            
            m_progress.fillAmount = progress;
        }

		void OnChangeTeam(int team)
		{
			if ( team == 0 )
			{
				m_bg.color = m_neutralColor;
			}
			else
			{
				m_progress.fillAmount = 1.0f;
			}
		}



		void LateUpdate()
		{
			if ( UiMode )
				return;


			Camera cam = Camera.main;

			if(cam != null)
			{
				float border = 0.3f;

				
				var  pos = cam.transform.InverseTransformPoint(DominationPoint.transform.position);
	
				
				pos.z = Mathf.Max(pos.z, 1);
				
				var p = cam.WorldToViewportPoint(cam.transform.TransformPoint(pos));
				
				if (p.x < border || p.x > (1-border) || p.y < border || p.y > (1-border))
				{
					m_arrow.gameObject.SetActive(true);
					
					var s = p - new Vector3(0.5f, 0.5f , 0f);
					s.z = 0;
					s.Normalize();
					
					float ang = Mathf.Atan2(s.y, s.x) * Mathf.Rad2Deg;
					m_arrow.rotation = Quaternion.AngleAxis(ang, Vector3.forward);
				}
				else
				{
					m_arrow.gameObject.SetActive(false);
				}
				
				p = new Vector3( Mathf.Clamp(p.x, border, 1-border), Mathf.Clamp(p.y, border, 1-border), p.z);
				
				transform.position = cam.ViewportToScreenPoint( p );

			}
		}
	}
}
