/*
 * Language picker button. On enable it applies the saved language, or a default mapped from the
 * system language, and makes clicks open the select dialog. OnSelectLanguage applies a choice,
 * hides the dialog and shows only the m_arLanguages view whose m_eName matches the current
 * language.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ButtonSelectLanguage : MonoBehaviour
    {
        public LanguageContentView[] m_arLanguages;
        public Transform m_selectDlg;

        void OnEnable()
        {
            int defaultLanguage = (int)ELanguage.English;
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Russian:
                case SystemLanguage.Belarusian:
                case SystemLanguage.Slovenian:
                case SystemLanguage.Ukrainian:
                    defaultLanguage = (int)ELanguage.Russian;
                    break;
                case SystemLanguage.Polish:
                    defaultLanguage = (int)ELanguage.Polish;
                    break;
            }

            // A value stored under the "language" pref overrides the system default, which is
            // English unless the mapping above picks another.
            OnSelectLanguage(PlayerPrefs.GetInt("language", defaultLanguage));

            Button button = GetComponent<Button>();
            // This is paired with the removal in OnDisable, so repeated enables do not stack
            // listeners.
            button.onClick.AddListener(OnShowDlg);
        }

        void OnChangeLanguage()
        {
            foreach (var lang in m_arLanguages)
            {
                // No view is shown if no entry matches the current language.
                if (LocalizedText.Language == lang.m_eName)
                {
                    lang.m_view.gameObject.SetActive(true);
                }
                else
                {
                    lang.m_view.gameObject.SetActive(false);
                }
            }
        }

        void OnDisable()
        {
            Button button = GetComponent<Button>();
            button.onClick.RemoveListener(OnShowDlg);
        }

        private void OnShowDlg()
        {
            m_selectDlg.gameObject.SetActive(true);
        }

        public void OnSelectLanguage(int language)
        {
            LocalizedText.SelectLanguage((ELanguage)language);
            m_selectDlg.gameObject.SetActive(false);

            OnChangeLanguage();
        }
    }
}
