/*
 * Pairs a Score with a context string; SetScoreEvent sets both and returns the instance.
 */
using UnityEngine;

namespace EvleNor
{
    public class ScoreEvent : ScriptableObject
    {
        public Score score;
        public string context = "";

        public ScoreEvent SetScoreEvent(Score s, string c)
        {
            score = s;
            context = c;
            return this;
        }

    }
}
