/*
 * Shows the end-of-match reward from RcClient.Instance.Rc.Rewards. Type 0 entries are the base
 * reward, and a type 1 entry is a bonus claimed by watching a rewarded video. Start hides the
 * panels, calls TryShowView and subscribes OnHaveReward, so a type 0 reward arriving later can
 * still fill the view. A watched ad's token is saved under the "reward" preference before it is
 * claimed and cleared only on success. TryShowView resends a saved token and returns without
 * showing the view. OnPressGetReward claims the base reward instead of the bonus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Reseption;
using MMO.Client.Unity.Operations;
using UnityEngine.Advertisements;
using MMO.Common;

namespace UI
{
    public class RewardEndGameDlg : MonoBehaviour
    {
        public Text m_rewardMoney;
        public Text m_rewardSilver;
        public Text m_rewardXp;
        public Text m_bonusMoney;
        public Text m_bonusSilver;
        public Text m_bonusXp;
        public Transform m_bonusFrame;
        public Transform m_view;
        public Button m_rewardBtn;
        public Button m_rewardAdsBtn;

        /// <summary>
        /// This holds the token of the first type 1 reward. OnPressHowRewardedAds sets it, and
        /// HandleShowResult claims with it.
        /// </summary>
        private string m_adsToken;

        public void OnPressHowRewardedAds()
        {
            // When no ad is ready, the press does nothing and both buttons stay visible.
            if (Advertisement.IsReady("rewardedVideo"))
            {
                foreach (var r in RcClient.Instance.Rc.Rewards)
                {
                    if (r.m_type == 1)
                    {
                        m_adsToken = r.m_token;
                        break;
                    }
                }

                // Without a type 1 token, the bonus frame is hidden and no ad is shown.
                if (m_adsToken == null || string.IsNullOrEmpty(m_adsToken))
                {
                    m_bonusFrame.gameObject.SetActive(false);
                    return;
                }

                // Both buttons are hidden while the ad plays. A skipped or failed ad brings back
                // only m_rewardBtn.
                m_rewardBtn.gameObject.SetActive(false);
                var options = new ShowOptions { resultCallback = HandleShowResult };
                Advertisement.Show("rewardedVideo", options);

                m_rewardAdsBtn.gameObject.SetActive(false);
            }
        }

        public void OnPressGetReward()
        {
            m_rewardAdsBtn.gameObject.SetActive(false);
            m_rewardBtn.gameObject.SetActive(false);
            // Every type 0 reward is claimed, not just the first. No callback is passed, so the
            // view is hidden right away, whatever the server answers.
            foreach (var r in RcClient.Instance.Rc.Rewards)
            {
                if (r.m_type == 0)
                {
                    Cl2Rc_GetReward.SendRequest(RcClient.Instance.Rc, r.m_token, null);
                    m_view.gameObject.SetActive(false);
                    m_bonusFrame.gameObject.SetActive(false);
                }
            }
        }

        private void HandleShowResult(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    Debug.Log("The ad was successfully shown.");
                    // The token is stored before the request, so a claim that does not succeed is
                    // sent again by the next TryShowView. The stored token is cleared only in the
                    // success branch.
                    PlayerPrefs.SetString("reward", m_adsToken);
                    PlayerPrefs.Save();
                    Cl2Rc_GetReward.SendRequest(RcClient.Instance.Rc, m_adsToken,
                        (handler, ret) =>
                        {
                            if (ret == EOpRet.cEOpRet_Success)
                            {
                                m_view.gameObject.SetActive(false);
                                m_bonusFrame.gameObject.SetActive(false);
                                PlayerPrefs.SetString("reward", string.Empty);
                                PlayerPrefs.Save();
                            }                            
                        });
                    break;
                case ShowResult.Skipped:
                    Debug.Log("The ad was skipped before reaching the end.");
                    m_rewardBtn.gameObject.SetActive(true);
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    m_rewardBtn.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Both panels start hidden, so the view becomes visible only once TryShowView finds a type
        /// 0 reward.
        /// </summary>
        void Start()
        {            
            m_view.gameObject.SetActive(false);
            m_bonusFrame.gameObject.SetActive(false);
            TryShowView();

            // OnDestroy removes this handler again.
            RcClient.Instance.Rc.OnHaveReward += OnHaveReward;
        }

        void OnDestroy()
        {
            RcClient.Instance.Rc.OnHaveReward -= OnHaveReward;
        }

        private void OnHaveReward(MMO.Common.NetData.Rc2Cl_HaveReward reward)
        {
            // Only a type 0 reward that arrives while the view is hidden refills the view.
            if (reward.m_type == 0 && !m_view.gameObject.activeInHierarchy)
            {
                TryShowView();
            }
        }

        private void TryShowView()
        {
            // A saved ad token takes precedence: it is resent, and the view stays hidden for this
            // call.
            var reward = PlayerPrefs.GetString("reward", string.Empty);
            if (!string.IsNullOrEmpty(reward))
            {
                Cl2Rc_GetReward.SendRequest(RcClient.Instance.Rc, reward,
                    (handler, ret) =>
                    {
                        if (ret == EOpRet.cEOpRet_Success)
                        {
                            PlayerPrefs.SetString("reward", string.Empty);
                            PlayerPrefs.Save();
                        }
                    });
                return;
            }

            // Only the first type 0 reward is shown. Each bonus label adds it to the first type 1
            // reward; for example, money 100 plus 50 shows 150.
            foreach (var r in RcClient.Instance.Rc.Rewards)
            {
                if (r.m_type == 0)
                {
                    m_rewardMoney.text = r.m_money.ToString();
                    m_rewardSilver.text = r.m_gold.ToString();
                    m_rewardXp.text = r.m_xp.ToString();

                    m_view.gameObject.SetActive(true);

                    // The bonus frame appears only when an ad is ready and a type 1 reward exists.
                    if (Advertisement.IsReady("rewardedVideo"))
                    {
                        foreach (var r2 in RcClient.Instance.Rc.Rewards)
                        {
                            if (r2.m_type == 1)
                            {
                                m_bonusMoney.text = (r.m_money + r2.m_money).ToString();
                                m_bonusSilver.text = (r.m_gold + r2.m_gold).ToString();
                                m_bonusXp.text = (r.m_xp + r2.m_xp).ToString();
                                m_bonusFrame.gameObject.SetActive(true);
                                break;
                            }
                        }
                    }

                    break;
                }
            }
        }

        void Update()
        {

        }
    }
}
