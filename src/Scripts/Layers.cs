/*
 * Saves and restores the layers of a Transform subtree: CollectLayersInfo records each object's
 * layer, one SetLayerReqursive overload sets one layer everywhere, and the other puts the recorded
 * layers back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Utils
{
	public class LayersInfo : Dictionary<Transform, int>
	{

	}

	public class Layers
	{
		public static void CollectLayersInfo(Transform obj, LayersInfo layersInfo)
		{
			layersInfo[obj] = obj.gameObject.layer;
			foreach (Transform trObj in obj)
			{
				CollectLayersInfo(trObj, layersInfo);
			}
		}

		public static void SetLayerReqursive(Transform obj, int iLayerId)
		{
			obj.gameObject.layer = iLayerId;

			foreach (Transform trObj in obj)
			{
				SetLayerReqursive(trObj, iLayerId);
			}
		}

		public static void SetLayerReqursive(Transform obj, LayersInfo layersInfo)
		{
			// The dictionary indexer throws KeyNotFoundException for any child added after
			// collection.
			obj.gameObject.layer = layersInfo[obj];
			foreach (Transform trObj in obj)
			{
				SetLayerReqursive(trObj, layersInfo);
			}
		}
	}
}
