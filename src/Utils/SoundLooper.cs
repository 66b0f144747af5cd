using UnityEngine;

namespace Utils
{
    // Plays a sound once or over and over from an AudioSource.
    public class SoundLooper : MonoBehaviour
    {
        public AudioSource m_audio;

        bool m_bLoop;
        float m_lastPlayTime = float.MinValue;

        public AudioSource Audio
        {
            get
            {
                if (m_audio == null)
                {
                    m_audio = GetComponent<AudioSource>();
                }
                return m_audio;
            }
        }

        public void StartLoop()
        {
            m_bLoop = true;
            if (!Audio.isPlaying)
            {
                Play();
            }
        }

        public void StopLoop()
        {
            if (m_bLoop)
            {
                m_bLoop = false;
                Audio.Stop();
            }
        }

        public void Stop()
        {
            m_bLoop = false;
            Audio.Stop();
        }

        public void PlayOnce()
        {
            PlayOnce(true, 0);
        }

        // Plays the sound once: bRestart starts it again while it plays; otherwise it plays only when it is quiet and
        // at least iMinInterval seconds after it last started.
        public void PlayOnce(bool bRestart, int iMinInterval)
        {
            if (!bRestart && (Audio.isPlaying || Time.time - m_lastPlayTime < iMinInterval))
            {
                return;
            }
            m_bLoop = false;
            Audio.Stop();
            Play();
        }

        void Play()
        {
            m_lastPlayTime = Time.time;
            Audio.Play();
        }

        void Update()
        {
            if (m_bLoop && !Audio.isPlaying)
            {
                Play();
            }
        }
    }
}
