/*
 * Fills its transform with one prefab instance per high score, after removing all existing
 * children. Each instance gets the player name, scenario version, "continent/city" region and
 * score in its named child texts.
 */
using UnityEngine;

namespace EvleNor
{
    public class ScoreBoardPopulator : MenuPopulator
    {
        public GameObject scoreItemPrefab;

        protected void Awake()
        {
            if (scoreItemPrefab == null) { Debug.LogError("ScoreBoardPopulator::Awake::scoreItemPrefab is empty. You must set this in the inspector."); }
        }

        public void PopulateBoard(HighScore[] highscores)
        {
            ClearTransform();
            // An empty array leaves the board with no children.
            foreach(HighScore h in highscores)
            {
                // Populate off of prefab
                GameObject newItem = Instantiate(scoreItemPrefab, transform, false);
                SetChildText(newItem, "Player", h.pla_name);
                SetChildText(newItem, "Version", h.scenario_version);
                SetChildText(newItem, "Region", h.continent + "/" + h.city);
                SetChildText(newItem, "Score", h.simc_score);
            }
        }
    }
}
