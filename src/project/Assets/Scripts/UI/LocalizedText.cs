/*
 * Puts localized strings into a Text, TextMeshProUGUI or Dropdown on the same object, using
 * m_strKey, or for a Dropdown each option's original text, as the key. All instances share one
 * static table built from StaticDb. Init rebuilds it only when the selected language differs from
 * the loaded one. SelectLanguage stores the choice in PlayerPrefs under "language" and raises a
 * static event. Every enabled instance is subscribed to that event from OnEnable until OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils.StaticDatas;

namespace UI
{
	public class LocalizedText : MonoBehaviour
	{
        private static Action s_onLanguageChanged;
        
        /// <summary>
        /// NOT_INITED differs from every selectable language, so the first Init always builds the
        /// table.
        /// </summary>
        private static ELanguage s_eCurrLanguage = ELanguage.NOT_INITED;
        /// <summary>
        /// Starts as EN; nothing in this class reads the "language" preference back.
        /// </summary>
        private static ELanguage s_eSelectedLanguage = ELanguage.EN;

        public static ELanguage Language { get { return s_eSelectedLanguage; } }

        private static Dictionary<string, string> s_arDb = new Dictionary<string, string>();

        public string m_strKey;

        private List<string> m_arDDOptions;

        public static string GetText(string key)
        {
            // Doesn't call Init, so before any instance has been enabled the table may be empty.
            // An unknown key throws KeyNotFoundException.
            return s_arDb[key];
        }

        public static void SelectLanguage(ELanguage eLang)
        {
            s_eSelectedLanguage = eLang;
            PlayerPrefs.SetInt("language", (int)s_eSelectedLanguage);
            PlayerPrefs.Save();
            if (s_onLanguageChanged != null)
            {
                s_onLanguageChanged();
            }
        }

        private static void Init()
        {
            if (s_eCurrLanguage != s_eSelectedLanguage)
            {
                s_eCurrLanguage = s_eSelectedLanguage;
                // For a language other than RU, EN or PL the switch adds nothing and the table
                // stays empty. A repeated key makes Add throw.
                s_arDb.Clear();
                foreach (var i in StaticDb.Instance.text)
                {
                    switch (s_eCurrLanguage)
                    {
                        case ELanguage.RU:
                            s_arDb.Add(i.Value.key.Value, i.Value.ru.Value);
                            break;
                        case ELanguage.EN:
                            s_arDb.Add(i.Value.key.Value, i.Value.en.Value);
                            break;
                        case ELanguage.PL:
                            s_arDb.Add(i.Value.key.Value, i.Value.pl.Value);
                            break;
                    }
                }
            }
        }

        void OnEnable()
        {
            // Applies the current language at once, then subscribes for later changes.
            OnChangeLanguage();
            s_onLanguageChanged += OnChangeLanguage;
        }

        void OnChangeLanguage()
        {
            Init();
            if (GetComponent<Text>() != null)
            {
                GetComponent<Text>().text = s_arDb[m_strKey];
            }

            if (GetComponent<TMPro.TextMeshProUGUI>() != null)
            {
                GetComponent<TMPro.TextMeshProUGUI>().text = s_arDb[m_strKey];
            }

            if (GetComponent<Dropdown>() != null)
            {
                var dd = GetComponent<Dropdown>();
                // The original option texts are captured only once and kept as keys, so later
                // changes translate from them, not from already translated text.
                if (m_arDDOptions == null)
                {
                    m_arDDOptions = new List<string>();
                    foreach (var op in dd.options)
                    {
                        m_arDDOptions.Add(op.text);
                    }
                }

                for (int i = 0; i < dd.options.Count; i++)
                {
                    dd.options[i].text = s_arDb[m_arDDOptions[i]];
                }

                // Hack for update text
                int value = dd.value;
                // Changing the value away and back forces the Dropdown to redraw its caption with
                // the new text.
                dd.value = 0;
                dd.value = 1;
                dd.value = value;
            }
        }

        void OnDisable()
        {
            
            s_onLanguageChanged -= OnChangeLanguage;
        }
    }
}
