/*
 * Sets up the game-resume scoreboard from one table template the first time the component is
 * enabled. In one-team mode the template becomes the single table, tinted for all teams. Otherwise
 * the template is cloned beside itself, so the manager gets two tables: the template first and the
 * clone second. Once the tables are assigned, the manager is told to refresh every row, and isInit
 * stops OnEnable from repeating the setup.
 */
using ZENDAVO.Internal.Structures;
using UnityEngine;

namespace ZENDAVO.Addon.GameResumePro
{
    public class bl_GMScoreboard : bl_PhotonHelper
    {
        public bl_PlayerScoreboard scoreboardManager;
        public bl_PlayerScoreboardTableBase scoreboardTemplate;
        private bool isInit = false;

        private void OnEnable()
        {
            if(!isInit)
                Init();
        }

        public void Init()
        {
            scoreboardManager.playerscoreboardUIBinding.SetActive(false);
            if (isOneTeamMode)
            {
                scoreboardManager.OneTeamScoreboard = scoreboardTemplate;
                bl_GraphicTeamColor gTeam = scoreboardTemplate.GetComponentInChildren<bl_GraphicTeamColor>();
                if (gTeam != null) gTeam.team = Team.All;
            }
            else
            {
                //we use the same template as base for the Team A
                bl_GraphicTeamColor gTeam = scoreboardTemplate.GetComponentInChildren<bl_GraphicTeamColor>();
                // Set to TeamB before Instantiate so the clone copies it; the template is switched
                // back to TeamA afterwards.
                if (gTeam != null) gTeam.team = Team.TeamB;

                var clone = Instantiate(scoreboardTemplate.gameObject);
                clone.transform.SetParent(scoreboardTemplate.transform.parent, false);
                scoreboardManager.TwoTeamScoreboards = new bl_PlayerScoreboardTableBase[2];
                scoreboardManager.TwoTeamScoreboards[0] = scoreboardTemplate;
                scoreboardManager.TwoTeamScoreboards[1] = clone.GetComponent<bl_PlayerScoreboardTableBase>();

                if (gTeam != null) gTeam.team = Team.TeamA;
            }

            scoreboardManager.ForceUpdateAll();
            isInit = true;
        }
    }
}
