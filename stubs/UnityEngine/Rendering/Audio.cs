// Stand-in for Unity's AudioListener, AudioSource and AudioClip (stubs/UnityEngine): settings are kept, a source plays from Play
// (or from being enabled with playOnAwake and a clip) until Stop or until it is disabled. Nothing is heard.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_Pitch = 1f;
        bool m_playing;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool isPlaying { get { return m_playing; } }

        public void Play() { m_playing = true; }
        public void Stop() { m_playing = false; }

        void OnEnable() { if (m_PlayOnAwake && m_Clip != null) m_playing = true; }
        void OnDisable() { m_playing = false; }
    }
}
