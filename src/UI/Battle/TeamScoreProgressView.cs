/*
 * Shows one team's Domination score as a fill bar and a number. The instance with m_isFriend set
 * follows the local avatar's team; the other follows the opposing team. Scores come from rule
 * property change events. When a player connects, both teams' scores are also read, so the bars
 * are filled before any change arrives.
 */
using MMO.Client.Unity;
using MMO.Client.Unity.World.Objects;
using MMO.Common.World.Rules;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Battle
{
    public class TeamScoreProgressView : MonoBehaviour
    {
        public bool m_isFriend;

        public Image m_progress;
        public TextMeshProUGUI m_cout;

        private object m_maxScore;

        public void UpdateProgress(int score, int maxScore)
        {
            // The cast makes this a float division, so a score of 30 out of 100 gives 0.3 and not
            // 0.
            m_progress.fillAmount = (float)score / maxScore;
            m_cout.text = score.ToString();
        }



        void Start()
        {
            Core.Game.Instance.OnConnectPlayer += OnConnectPlayer;
            Core.Game.Instance.onGameRulesPropertyChanged += OnGameRulesPropertyChanged;
        }

        void OnDestroy()
        {
            Core.Game.Instance.OnConnectPlayer -= OnConnectPlayer;
            Core.Game.Instance.onGameRulesPropertyChanged -= OnGameRulesPropertyChanged;
        }

        private void OnConnectPlayer(Item item)
        {
            OnGameRulesPropertyChanged(Domination.ScoreTeam1, ((SceneObjectWrapper)Core.Game.Instance.NetGame.Scene.RulesImpl).GetProperty(Domination.ScoreTeam1));
            OnGameRulesPropertyChanged(Domination.ScoreTeam2, ((SceneObjectWrapper)Core.Game.Instance.NetGame.Scene.RulesImpl).GetProperty(Domination.ScoreTeam2));
        }

        private void OnGameRulesPropertyChanged(string name, object value)
        {
            int nTeam = 0;
            // Only the two team score properties are handled. Any other name leaves nTeam at 0 and
            // is ignored.
            if (name == Domination.ScoreTeam1)
            {
                nTeam = 1;
            }

            if (name == Domination.ScoreTeam2)
            {
                nTeam = 2;
            }

            // The avatar's team is what decides which bar is the friendly one, so nothing updates
            // until the avatar exists.
            if (nTeam != 0 && NetGame.Instance.Avatar != null)
            {
                // The max score is read once and cached as a boxed object. Unboxing it with (int)
                // requires the property to hold an int, and the same holds for value.
                if (m_maxScore == null)
                    m_maxScore = ((SceneObjectWrapper)NetGame.Instance.Scene.RulesImpl).GetProperty(Domination.MaxScore);

                if (NetGame.Instance.Avatar.Team == nTeam && m_isFriend)
                    UpdateProgress((int)value, (int)m_maxScore);

                if (NetGame.Instance.Avatar.Team != nTeam && !m_isFriend)
                    UpdateProgress((int)value, (int)m_maxScore);
            }
        }
    }
}
