using UnityEngine;

namespace Audio
{
    // A sound to play: one of its clips, picked at random.
    public class AudioEvent : ScriptableObject
    {
        public AudioClip[] m_clips;

        public void Play(AudioSource source)
        {
            if (m_clips == null || m_clips.Length == 0)
            {
                return;
            }
            source.clip = m_clips[Random.Range(0, m_clips.Length)];
            source.Play();
        }
    }
}
