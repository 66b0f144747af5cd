/*
 * Require makes, at most once, an object that survives level loads; its Update calls
 * NetGame.Instance.Update each frame while an instance exists.
 */
using UnityEngine;

namespace MMO.Client.Unity.Behaviours
{
    // Services the battle connection once a frame, across level loads.
    public class NetGameBehaviour : MonoBehaviour
    {
        static NetGameBehaviour s_instance;

        public static void Require()
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("NetGame");
                // Kept across level loads, so s_instance stays set and no second object is made.
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<NetGameBehaviour>();
            }
        }

        void Update()
        {
            if (NetGame.Instance != null)
            {
                NetGame.Instance.Update();
            }
        }
    }
}
