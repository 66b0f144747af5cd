/*
 * Holds shadow configuration as an array of LOD entries plus scene bounds, all edited in the
 * inspector; the class has no behavior of its own. Each LOD carries four sets of cascade ranges
 * and volume corrections, three cascade skip parameter sets, shadow map and screen shadow shaders
 * with blur settings, caster and receiver layer masks, a PCF mode and quality levels. Fields
 * marked NonSerialized are runtime-only values that are not saved with the component.
 */
using System;
using UnityEngine;

namespace Shadows {
	[AddComponentMenu("Game/Shadows/Shadow Collector")]
	public class ShadowCollector:MonoBehaviour {
		public enum CascadeSkipMode {
			Regular = 0,
			Fast = 1,
			UltraFast = 2
		}

		/// <summary>
		/// Serializable lets Unity store and edit this struct as part of LOD in the inspector.
		/// </summary>
		[Serializable]
		public struct CascadeSkipParams {
			public int skipCount1;
			public int skipCount2;
			public int skipCount3;
			public int skipOffset2;
			public int skipOffset3;
		}

		public enum PCFMode {
			Off = 0,
			PCF4 = 1,
			PCF4Far = 2
		}

		public enum ShadowMapsVariant {
			One = 0,
			Two0 = 1,
			Two01 = 2,
			Two012 = 3,
			Three = 4,
			Three01 = 5,
			Three12 = 6,
			Four = 7
		}

		[Serializable]
		public struct ShadowVolume {
			public float left;
			public float right;
			public float bottom;
			public float top;
			public float near;
			public float far;
		}

		[Serializable]
		public struct LOD {
			/// <summary>
			/// NonSerialized keeps these fields out of saved data and the inspector, so they start
			/// at their default values on each load.
			/// </summary>
			[NonSerialized]
			public int cascadeCount;
			[NonSerialized]
			public Matrix4x4 cameraShadowsRangeProjectionMatrix0;
			[NonSerialized]
			public Matrix4x4 cameraShadowsRangeProjectionMatrix1;
			[NonSerialized]
			public Matrix4x4 cameraShadowsRangeProjectionMatrix2;
			[NonSerialized]
			public Matrix4x4 cameraShadowsRangeProjectionMatrix3;
			[NonSerialized]
			public Vector4 shadowCascadeCenters;
			[NonSerialized]
			public Vector4 shadowCascadeSqHalfSizes;

			public float fastCameraRotationSpeed;
			public float ultraFastCameraRotationSpeed;

			public CascadeSkipParams cascadeRegularSkipParams;
			public CascadeSkipParams cascadeFastSkipParams;
			public CascadeSkipParams cascadeUltraFastSkipParams;

			public float shadowRange0;
			public float shadowRange1;
			public float shadowRange2;
			public float shadowRange3;

			public ShadowVolume shadowVolumeCorrection0;
			public ShadowVolume shadowVolumeCorrection1;
			public ShadowVolume shadowVolumeCorrection2;
			public ShadowVolume shadowVolumeCorrection3;

			[NonSerialized]
			public float maxShadowRange;

			public int shadowMapCascadeWidth;
			public int shadowMapCascadeHeight;

			public Shader shadowMapShader;
			public string shadowMapShaderReplacementTag;
			
			public float shadowBias;

			public LayerMask shadowCastersLayerMask;
			public LayerMask shadowRecieversLayerMask;

			public Shader screenShadowShader;
			public string screenShadowShaderReplacementTag;
			public int screenShadowHorizDownScale;
			public int screenShadowVertDownScale;

			public Shader screenShadowBlurShader;
			public int screenShadowBlurPassIndex0;
			public int screenShadowBlurHorizDownScale0;
			public int screenShadowBlurVertDownScale0;
			public Vector4 screenShadowBlurParams0;
			public int screenShadowBlurPassIndex1;
			public int screenShadowBlurHorizDownScale1;
			public int screenShadowBlurVertDownScale1;
			public Vector4 screenShadowBlurParams1;

			public PCFMode pcfMode;

			public int minQualityLevel;
			public int qualityLevel;

			public Color shadowColor;

			[NonSerialized]
			public ShadowMapsVariant shadowMapsVariant;
		}

		[SerializeField]
		public LOD[] _lods;

		[SerializeField]
		public Vector3 _sceneBoundsMin;
		[SerializeField]
		public Vector3 _sceneBoundsMax;
	}
}
