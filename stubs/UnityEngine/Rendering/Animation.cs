// Stand-in for Unity's Animator (stubs/UnityEngine): parameters are kept and read back, a trigger stays set until reset.
// No state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public sealed class Animator : Behaviour
    {
        [SerializeField] AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;
        readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();
        readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();

        public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }

        /// <summary>
        /// Any name reads as 0 until it is set. Unity warns when a parameter does not exist, and
        /// this stub never does.
        /// </summary>
        float Get(string name) { return m_parameters.TryGetValue(name, out float v) ? v : 0f; }

        public void SetTrigger(string name) { m_parameters[name] = 1f; }
        public void ResetTrigger(string name) { m_parameters[name] = 0f; }
        public bool GetBool(string name) { return Get(name) != 0f; }
        public void SetInteger(string name, int value) { m_parameters[name] = value; }
        public int GetInteger(string name) { return (int)Get(name); }
        public void SetLayerWeight(int layerIndex, float weight) { m_layerWeights[layerIndex] = weight; }
        public float GetLayerWeight(int layerIndex) { return m_layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f); }
    }
}
