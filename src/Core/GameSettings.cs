/*
 * Reads the player's options from PlayerPrefs, under the key constants below, into static fields
 * or engine settings. Each Apply method rereads its own key, so calling it again picks up a newly
 * saved value. The static constructor applies distance, sensitivity and auto-attack the first time
 * the class is used. Sound and render quality take effect only when their Apply methods are
 * called.
 */
using System;
using UnityEngine;

namespace Core
{
    public class GameSettings
    {
        public const string PlayerPrefs_Sound = "Sound";
        public const string PlayerPrefs_RenderQuality = "RenderQuality";
        public const string PlayerPrefs_AutoAttack = "AutoAttack";
        public const string PlayerPrefs_MaxDist = "MaxDist";
        public const string PlayerPrefs_Sens = "Sens";
        public const string PlayerPrefs_ControlId = "ControlId";

        public string ServerAddress;
        public string ApplicationName;

        // What the options apply to: the battle camera reads the distance and sensitivity, the weapons the auto-attack.
        public static bool AutoAttackEnable;
        public static Action onChangeAutoAttack;
        public static int MaxDist;
        public static float CameraSens;

        // The saved options hold from the start, before the options dialog first opens.
        static GameSettings()
        {
            ApplyMaxDist();
            ApplyCameraSens();
            ApplyAutoAttack();
        }

        public static int GetDefaultRenderQuality()
        {
            return 0;
        }

        public static void ApplySound()
        {
            // A stored 0, which is also the default, means sound on at full volume; any other
            // value mutes.
            AudioListener.volume = PlayerPrefs.GetInt(PlayerPrefs_Sound, 0) == 0 ? 1.0f : 0.0f;
        }

        public static void ApplyRenderQuality()
        {
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt(PlayerPrefs_RenderQuality, GetDefaultRenderQuality()));
        }

        public static void ApplyMaxDist()
        {
            MaxDist = PlayerPrefs.GetInt(PlayerPrefs_MaxDist, 0);
        }

        public static void ApplyCameraSens()
        {
            // Sensitivity is stored as an integer percent: the default 19 gives 0.19.
            CameraSens = PlayerPrefs.GetInt(PlayerPrefs_Sens, 19) / 100.0f;
        }

        public static void ApplyAutoAttack()
        {
            AutoAttackEnable = PlayerPrefs.GetInt(PlayerPrefs_AutoAttack, 0) != 0;
            // Listeners hear of each change. During the static constructor there are none yet,
            // because subscribing runs the constructor first.
            if (onChangeAutoAttack != null)
            {
                onChangeAutoAttack();
            }
        }
    }
}
