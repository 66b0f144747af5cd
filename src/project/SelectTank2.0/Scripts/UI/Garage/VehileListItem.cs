/*
 * Holds a vehicle id for one list entry and looks up that vehicle's static record and whether the
 * player owns it, meaning some inventory item references the vehicle.
 */
using Reseption;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using building2;
using MMO.Common.NetData;
using MMO.Common;
using MMO.Common.Operations;
using UnityEngine;

namespace UI.Garage
{
	public class VehileListItem:MonoBehaviour
	{
		public int m_iDbVhicleId;
		
		
		public bool IsActive {
			get {
				foreach (StaticData.item Item in RcClient.Instance.Rc.Items) {
					if(Item.vehicle_id.Value == m_iDbVhicleId)
						return true;
				}
				return false;
			}
		}
		
		public StaticData.vehicle Record {
			get {
				return StaticDb.Instance.vehicle[m_iDbVhicleId];
			}
		}
	}
}
