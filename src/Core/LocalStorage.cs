using UnityEngine;

namespace Core
{
    public class LocalStorage
    {
        const string PlayerPrefsKey = "LocalStorage";

        static LocalStorage s_instance;

        public string m_accessToken;

        public static LocalStorage Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = JsonUtility.FromJson<LocalStorage>(PlayerPrefs.GetString(PlayerPrefsKey, "{}"));
                }
                return s_instance;
            }
        }

        public void Save()
        {
            PlayerPrefs.SetString(PlayerPrefsKey, JsonUtility.ToJson(this));
            PlayerPrefs.Save();
        }
    }
}
