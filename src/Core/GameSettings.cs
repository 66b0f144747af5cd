using UnityEngine;

namespace Core
{
    public class GameSettings
    {
        public const string PlayerPrefs_Sound = "Sound";
        public const string PlayerPrefs_RenderQuality = "RenderQuality";

        public string ServerAddress;
        public string ApplicationName;

        public static int GetDefaultRenderQuality()
        {
            return 0;
        }

        public static void ApplySound()
        {
            AudioListener.volume = PlayerPrefs.GetInt(PlayerPrefs_Sound, 0) == 0 ? 1.0f : 0.0f;
        }

        public static void ApplyRenderQuality()
        {
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt(PlayerPrefs_RenderQuality, GetDefaultRenderQuality()));
        }
    }
}
