/*
 * Gives one AppEntry, made on first use and kept across scene loads, that holds the newest part of
 * Unity's log, switches all sound through AudioListener.pause and calls
 * Reseption.RcClient.Instance.OnUpdate each frame. Awake hooks the log and starts
 * Utils.AdsManager; OnDestroy unhooks the log.
 */
using System.Text;
using UnityEngine;

namespace EntryPoint
{
    public class AppEntry : MonoBehaviour
    {
        static AppEntry s_instance;

        // The newest part of the log, which the support mail carries.
        const int LOG_LENGTH = 4096;
        StringBuilder m_log = new StringBuilder();

        public static AppEntry Instance
        {
            get
            {
                // The first call makes the object and its component, so later calls return the
                // same instance.
                if (s_instance == null)
                {
                    GameObject go = new GameObject("AppEntry");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<AppEntry>();
                }
                return s_instance;
            }
        }

        public bool EnableSound
        {
            get { return !AudioListener.pause; }
            set { AudioListener.pause = !value; }
        }

        public string Log
        {
            get { return m_log.ToString(); }
        }

        public static void DestroyGameObject(GameObject obj, float time)
        {
            Destroy(obj, time);
        }

        void Awake()
        {
            Application.logMessageReceived += OnLogMessage;
            Utils.AdsManager.Instance.Init();
        }

        void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessage;
        }

        void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            m_log.AppendLine(condition);
            if (m_log.Length > LOG_LENGTH)
            {
                // Drops the oldest characters. For example, at 4100 characters the first 4 go,
                // which may cut a line partway.
                m_log.Remove(0, m_log.Length - LOG_LENGTH);
            }
        }

        void Update()
        {
            Reseption.RcClient.Instance.OnUpdate();
        }
    }
}
