/*
 * Loads stored PlayerPrefs choices into the option controls and writes them back. Sound, auto
 * attack, max distance and sensitivity are each saved under two keys: the Core.GameSettings key
 * and a copy prefixed with "OptionsDlg". Start reads the prefixed copies of these four, but reads
 * render quality from its plain key. Start also passes every loaded value through its OnSelect
 * method, so the stored render quality and sound are applied as soon as the dialog opens. Apply
 * saves all the controls, runs the remaining GameSettings apply steps and destroys the dialog.
 * Cancel only destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI
{
    public class OptionsDlg : MonoBehaviour
    {
        public Dropdown m_renderQualityList;
        public Dropdown m_soundList;
        public Dropdown m_autoAttackList;
        public Dropdown m_maxDistList;

        public Transform m_optionsDlg;

        public Text m_sensText;
        public Slider m_sens;

        /// <summary>
        /// Render quality and sound are applied inside their own OnSelect methods. The other three
        /// settings are only written by their methods, and they take effect through the three Apply
        /// calls below.
        /// </summary>
        public void OnPressApply()
        {
            OnSelectRenderQuality(m_renderQualityList.value);
            OnSelectSound(m_soundList.value);
            OnSelectAutoAttack(m_autoAttackList.value);
            OnSelectMaxList(m_maxDistList.value);
            // The slider value is scaled to a whole percent and truncated, so 0.19 is stored as 19
            // and 0.195 is also stored as 19.
            OnSelectSens((int)(m_sens.value * 100f));

            Core.GameSettings.ApplyMaxDist();
            Core.GameSettings.ApplyAutoAttack();
            Core.GameSettings.ApplyCameraSens();

            EntryPoint.AppEntry.DestroyGameObject(gameObject, 0);
        }

        /// <summary>
        /// Nothing is written here, but values Start already saved stay in PlayerPrefs.
        /// </summary>
        public void OnPressCancel()
        {
            EntryPoint.AppEntry.DestroyGameObject(gameObject, 0);
        }

        /// <summary>
        /// Hiding m_optionsDlg hands the screen to the controls sub-dialog. OnCloseControlsDlg
        /// shows the panel again.
        /// </summary>
        public void OnOpenControlsDlg()
        {
            m_optionsDlg.gameObject.SetActive(false);
        }

        public void OnCloseControlsDlg()
        {
            m_optionsDlg.gameObject.SetActive(true);
        }

        public void OnSelectRegion(int iItem)
        {
        }

        public void OnSelectRenderQuality(int iItem)
        {
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_RenderQuality, iItem);
            PlayerPrefs.Save();
            Core.GameSettings.ApplyRenderQuality();
        }

        public void OnSelectSound(int iItem)
        {
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_Sound, iItem);
            // The second key is the one Start reads back for this setting.
            PlayerPrefs.SetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_Sound, iItem);
            PlayerPrefs.Save();
            Core.GameSettings.ApplySound();
        }

        public void OnSelectAutoAttack(int iItem)
        {
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_AutoAttack, iItem);
            PlayerPrefs.SetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_AutoAttack, iItem);
            PlayerPrefs.Save();
        }

        public void OnSelectMaxList(int iItem)
        {
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_MaxDist, iItem);
            PlayerPrefs.SetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_MaxDist, iItem);
            PlayerPrefs.Save();
        }

        public void OnSelectSens(int iItem)
        {
            PlayerPrefs.SetInt(Core.GameSettings.PlayerPrefs_Sens, iItem);
            PlayerPrefs.SetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_Sens, iItem);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The panel is forced visible in case it was left hidden. The defaults are
        /// GetDefaultRenderQuality for render quality, 0 for the three dropdowns and 19 for
        /// sensitivity, which puts the slider at 0.19 and the label at "19".
        /// </summary>
        void Start()
        {
            m_optionsDlg.gameObject.SetActive(true);

            int iValue = 0;

            iValue = PlayerPrefs.GetInt(Core.GameSettings.PlayerPrefs_RenderQuality, Core.GameSettings.GetDefaultRenderQuality());
            m_renderQualityList.value = iValue;
            OnSelectRenderQuality(iValue);

            iValue = PlayerPrefs.GetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_Sound, 0);
            m_soundList.value = iValue;
            OnSelectSound(iValue);

            iValue = PlayerPrefs.GetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_AutoAttack, 0);
            m_autoAttackList.value = iValue;
            OnSelectAutoAttack(iValue);

            iValue = PlayerPrefs.GetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_MaxDist, 0);
            m_maxDistList.value = iValue;
            OnSelectMaxList(iValue);

            iValue = PlayerPrefs.GetInt("OptionsDlg" + Core.GameSettings.PlayerPrefs_Sens, 19);
            m_sens.value = iValue / 100f;
            m_sensText.text = iValue.ToString();
            OnSelectSens(iValue);

            // The listener is added after m_sens.value is set, so that first assignment does not
            // call OnSensChanged. The label was already set directly above.
            m_sens.onValueChanged.AddListener(OnSensChanged);
        }

        void OnSensChanged(float v)
        {
            // This only updates the label: 0.457 shows "45". The value is not saved until Apply.
            m_sensText.text = ((int)(v * 100)).ToString();
        }
    }
}
