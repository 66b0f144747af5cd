/*
 * Keeps the device's saved state as one shared object. It is parsed lazily from a JSON string in
 * PlayerPrefs on first access, using {} when nothing is saved, and Save writes it back whole.
 */
using UnityEngine;

namespace Core
{
    // What the device keeps between runs, in PlayerPrefs.
    public class LocalStorage
    {
        const string PlayerPrefsKey = "LocalStorage";

        public static Color DEF_PRIMARY = Color.white;
        public static Color DEF_SECONDARY = Color.gray;
        public const int DEF_VEHICLE = 1;

        static LocalStorage s_instance;

        public string m_accessToken;
        public int m_selectedMech = DEF_VEHICLE;
        public int m_hatId = -1;
        public int m_parachuteId = -1;
        public Color m_primaryColor = DEF_PRIMARY;
        public Color m_secondaryColor = DEF_SECONDARY;
        public int[] m_mechSlots = new[] { -1, -1, -1, -1, -1, -1, -1 };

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
            // PlayerPrefs.Save writes the prefs to disk now rather than on quit.
            PlayerPrefs.Save();
        }
    }
}
