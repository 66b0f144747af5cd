/*
 * Attribute carrying float Min and Max bounds, set only through its constructor.
 */
using UnityEngine;

namespace Utils
{
	public class MinMaxRangeAttribute : System.Attribute
	{
		public float Min { get; private set; }

		public float Max { get; private set; }

		public MinMaxRangeAttribute(float min, float max)
		{
			Min = min;
			Max = max;
		}
	}
}
