/*
 * Handles a rating prompt. Lower ratings just close it, while the top rating opens the store page,
 * saves a large negative "rateus" preference and closes the dialog.
 */
using UnityEngine;

namespace UI
{
    public class RateUsDlg : MonoBehaviour
    {
        public void OnPressRate14()
        {
            gameObject.SetActive(false);
        }

        public void OnPressRate5()
        {
            Application.OpenURL("market://details?id=com.example.game");
            PlayerPrefs.SetInt("rateus", -9999999);
            PlayerPrefs.Save();
            gameObject.SetActive(false);
        }
    }
}
