/*
 * Score stores a point modifier, a rationale text and a best-choice flag, and moves them to and
 * from a <score> XML element. LoadFromXml fills the fields from the modifier and isBest attributes
 * and the inner text. When the current scenario requires translation, it also starts a coroutine
 * whose callback overwrites rationale later. ToXml writes the same three values back, so it emits
 * whatever rationale holds at that moment, translated or not. ScenarioScore groups ScoreEvents
 * with scenario metadata and two totals.
 */
using UnityEngine;

namespace EvleNor
{
public class ScenarioScore
{
    public ScenarioScore()
    {
        scoreEvents = new System.Collections.Generic.List<ScoreEvent>();
    }
    public System.Collections.Generic.List<ScoreEvent> scoreEvents;
    public SydaNex.ScenarioMetadata scenarioMetadata;
    /// <summary>
    /// Both totals start at -1, a value distinct from any zero score.
    /// </summary>
    public int maxScore = -1;
    public int totalScore = -1;
}

public class Score : ScriptableObject, System.ICloneable
	{
        public int score;
        public string rationale = "";
        public bool isBest = false;

        private static bool doingTranslation = false;

        /// <summary>
        /// Returns this, so it can be chained directly after
        /// ScriptableObject.CreateInstance&lt;Score&gt;().
        /// </summary>
        public Score setScore(int score, string rationale, bool isBest)
        {
            this.score = score;
            this.rationale = rationale;
            this.isBest = isBest;
            return this;
        }

        public string ToString()
        {
            return "Score: " + score + ", " + rationale;
        }

		public object Clone()
		{
			// ScriptableObjects are made through CreateInstance rather than new. Only the three
			// public fields are copied onto the fresh instance.
			Score newObject = ScriptableObject.CreateInstance <Score>();
			newObject.score = score;
			newObject.rationale = rationale;
			newObject.isBest = isBest;
			return newObject;
		}

		public void LoadFromXml(System.Xml.XmlNode node)
		{
			// <scenario>
			//    <score modifier="-50" isBest="true">Dispensed medication without checking for correct identity of patient callback</score>
			// </scenario>
			if (node != null)
			{
				// Set score and rationale
				score = EvleNor.Helpers.XmlHelper.CheckAndSetInt(node, "@modifier");
				rationale = node.InnerText;
				// A missing isBest attribute yields false.
				isBest = EvleNor.Helpers.XmlHelper.CheckAndSetBool(node, "@isBest", false);

                if(Globals.scenario.requiresTranslation)
                {
                    // The translation arrives asynchronously, so until OnTranslationReady runs,
                    // rationale still holds the source text from the XML.
                    Globals.scenarioManager.StartCoroutine(Helpers.GoogleTranslateBuffer.MakeRequest(rationale, OnTranslationReady));
                }
            }
		}

        void OnTranslationReady(string translated, string error)
        {
            // The rationale is replaced only on success with non-empty text. An empty result with
            // no error keeps the original text and logs nothing.
            if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(translated))
            {
                // google translate translates the ? to the full-width, CJK character version, which looks
                // odd in in-game text, so we replace it here at the last second
                translated = translated.Replace("？", "?");
                // The full-width comma gets the same last-moment replacement as the question mark.
                translated = translated.Replace("，", ",");
                rationale = translated;
            }
            else if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError("Score::OnTranslationReady::" + error);
            }

            // Reached on every outcome, whether success, error or empty result.
            Helpers.GoogleTranslateBuffer.RequestCompleted();
        }

        public System.Xml.XmlNode ToXml(Helpers.XmlHelper xmlOut)
        {
            System.Xml.XmlNode node = xmlOut.CreateSimpleNode("score", rationale);
            xmlOut.AddAttribute(node, "modifier", score.ToString());
            xmlOut.AddAttribute(node, "isBest", isBest.ToString());
            return node;
        }
    }
}
