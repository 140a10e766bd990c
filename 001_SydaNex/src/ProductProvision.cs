using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

namespace SydaNex
{
    /// <summary>
    /// A requirement to provide a TakeableProduct to a patient NPC prescription, including scoring & assessment of instructions, dose selection and administration.
    /// </summary>
    public class ProductProvision : ScriptableObject
    {
        /// <summary>
        /// 0 for medication, 1 for ATC Code
        /// </summary>
        public int codeType;
        public static class CODE_TYPE { public const int UUID = 0, ATC = 1; }
        /// <summary>
        /// Insertion order is what the directions editor reorders; the key lookup relies on
        /// InstructionsLabel.Equals.
        /// </summary>
        public Dictionary<InstructionsLabel, EvleNor.Score> instructions = new Dictionary<InstructionsLabel, EvleNor.Score>();
        /// <summary>
        /// Keyed by each DoseAdministration's ToString, so two entries with the same text cannot
        /// both be added.
        /// </summary>
        public OrderedDictionary doseAdministration = new OrderedDictionary();
        /// <summary>
        /// Either the id of a product or an ATC code, depending on codeType.
        /// </summary>
        public string id;
        public float strength;
        public string ATCdef = "";
        public Expression dependency;
        /// <summary>
        /// The provided score that the product has if it is dispensed appropriately.
        /// </summary>
        public Score provisionScore;
        public TakeableProduct product;
        public InteractiveNPC npc;
        /// <summary>
        /// Set once an ATC-group provision has been scored, so a second product from the same group
        /// draws a penalty instead.
        /// </summary>
        protected bool alreadyUsed = false;

        public Score CheckInstructions(InstructionsLabel inst)
        {
            if (inst == null)
            {
                return null;
            }
            else
            {
                // Matching goes by Equals rather than the key's reference, so an equivalent label
                // built elsewhere still finds its score.
                foreach (KeyValuePair<InstructionsLabel, Score> pair in instructions)
                {
                    InstructionsLabel il = pair.Key;
                    if (il.Equals(inst))
                    {
                        return instructions[il];
                    }
                }
            }
            // Once any accepted directions exist, a label that matches none scores 0 with a
            // mistake note; with none listed, labels are not scored.
            if (instructions.Count > 0)
            {
                Score score = ScriptableObject.CreateInstance<Score>();
                score.setScore(0, "Incorrect usage instructions on label.", false);
                return score;
            }
            return null;
        }

        /// <summary>
        /// Loads the ProductProvision state from XML. Node should be something like:
        /// <provided_product id="METFORMIND" type="1" strength="500.0">
        ///  <score score="10" rationale="Quits any management job halts" mistake="true" />
        ///</provided_product>"
        /// </summary>
        /// <param name="n">The XML node to load from. Should be something like
        /// <provided_product id="METFORMIND" type="1" strength="500.0">
        ///  <score score="10" rationale="Quits any management job halts" mistake="true" />
        ///</provided_product></param>
        public void LoadFromXml(XmlNode n)
        {
            if (n != null)
            {

                id = XmlHelper.CheckAndSetString(n, "@id", false);
                // Reloading resets the same-group tracking so a reused provision starts unscored.
                alreadyUsed = false;
                codeType = XmlHelper.CheckAndSetInt(n, "@type", false);
                // For a product id with no entry in the database, product stays as it was and the
                // label scoring below gets that value.
                if(codeType == 0)  // is a product id
                {
                    if(PharmacyGlobals.productDatabase.AllProducts.ContainsKey(id))
                    {
                        product = PharmacyGlobals.productDatabase.AllProducts[id];
                    }
                }
                if(codeType == 1)  // is an ATC code
                {
                    // An id that is not a valid ATC code leaves ATCdef untouched.
                    if(ATCCode.IsATCCode(id))
                    {
                        ATCdef = ATCCode.GetDefinition(id);
                    }
                }
                strength = XmlHelper.CheckAndSetFloat(n, "@strength", false);
                // Cleared before reading so loading twice does not add the directions again.
                instructions.Clear();
                doseAdministration.Clear();


                provisionScore = ScriptableObject.CreateInstance<Score>();
                provisionScore.LoadFromXml(n.SelectSingleNode("score"));

                string dependenciesExpression = XmlHelper.CheckAndSetString(n,"dependencies", false);
                dependency = ScriptableObject.CreateInstance<Expression>();
                dependency.CreateExpression(dependenciesExpression);

                XmlNodeList instructionsNodes = n.SelectNodes("instructions");
                foreach (XmlNode instructionsNode in instructionsNodes)
                {
                    string il = XmlHelper.CheckAndSetString(instructionsNode, "text", false);
                    InstructionsLabel i = ScriptableObject.CreateInstance<InstructionsLabel>();
                    i.LoadFromCodedText(il);
                    i.product = product;
                    Score s = ScriptableObject.CreateInstance<Score>();
                    s.LoadFromXml(instructionsNode.SelectSingleNode("score"));
                    // s comes from CreateInstance and is not null here, so only a missing text
                    // leads to the log branch.
                    if (s != null && il != null)
                    {
                        instructions.Add(i, s);
                    }
                    else
                    {
                        Debug.Log("ProductProvision::LoadFromXml::Could not parse a product provision node, text or score tag is missing.");
                    }
                }

                XmlNodeList doseAdministrationsNodes = n.SelectNodes("doseAdministration");
                foreach (XmlNode dsNode in doseAdministrationsNodes)
                {
                    DoseAdministration e = ScriptableObject.CreateInstance<DoseAdministration>();
                    e.LoadFromXml(dsNode);
                    // e comes from CreateInstance and is not null here, so the log branch is not
                    // reached by a parse failure.
                    if(e != null)
                    {
                        // Add throws on a duplicate key, so two dose nodes with the same ToString
                        // stop the load.
                        doseAdministration.Add(e.ToString(), e);
                    }
                    else
                    {
                        Debug.Log("ProductProvision::LoadFromXml::Could not parse a dose administration node.");
                    }

                }
            }
        }

        /// <summary>
        /// Converts this ProductProvision into its XML representation.
        /// </summary>
        /// <param name="xmlOut">XmlHelper for generating the associated XML.</param>
        /// <returns>XML representation of this ProductProvision
        /// </returns>
        public XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode prov = xmlOut.CreateElement("provided_product");

            xmlOut.AddAttribute(prov, "id", id);
            xmlOut.AddAttribute(prov, "type", codeType.ToString());
            // Written with the current culture, so a comma-decimal locale writes "500,5" rather
            // than "500.5".
            xmlOut.AddAttribute(prov, "strength", strength.ToString());


            XmlNode scoreNode = provisionScore.ToXml(xmlOut);
            prov.AppendChild(scoreNode);
            
            XmlNode depsNode = dependency.ToXml(xmlOut);
            prov.AppendChild(depsNode);

            foreach (KeyValuePair<InstructionsLabel, Score> pair in instructions)
            {
                XmlNode instructs = xmlOut.CreateElement("instructions");
                prov.AppendChild(instructs);

                XmlNode il = xmlOut.CreateSimpleNode("text", pair.Key.ToCodedText());
                instructs.AppendChild(il);

                XmlNode s = pair.Value.ToXml(xmlOut);
                instructs.AppendChild(s);
            }

            foreach(DictionaryEntry pair in doseAdministration)
            {
                XmlNode it = ((DoseAdministration)pair.Value).ToXml(xmlOut);
                prov.AppendChild(it);
            }

            return prov;
        }

         /// <summary>
         /// Assesses whether the passed product correctly fulfils this product provision and scores accordingly.
         /// </summary>
         /// <param name="p">The product to assess.</param>
         /// <param name="addScoreEntries">Whether to add the score to the scorecard.</param>
         /// <returns>True if the product matches this provision criteria.</returns>
        public bool Evaluate(TakeableProduct p, bool addScoreEntries)
        {
            // An unmet dependency rejects the product before any scoring, even when the product
            // matches.
            if (!dependency.isSatisfied())
            {
                return false;
            }

            // Product ids must match exactly; in this mode the provision can be scored each time
            // it is evaluated.
            if (codeType == 0 && id == p.id)
            {
                if (addScoreEntries)
                {
                    ScoreLabel(p);
                    ScoreDoseAdministration(p);
                    if (p.npc != null)
                    {
                        Globals.scenario.AddScoreEvent(provisionScore, LocalizationManager.GetTranslation("ScoreCard/Gave", true) + " " + p.objectName + "->" + p.npc.objectName);
                    }
                    else
                    {
                        Globals.scenario.AddScoreEvent(provisionScore, LocalizationManager.GetTranslation("ScoreCard/Gave", true) + " " + p.objectName);
                    }
                }
                // product where we were expecting it to be
                return true;
            }
            if (codeType == 1)
            {
                var s = id;
                var len = s.Length;
                // ATC matching is by prefix: an id of "A10" accepts a product coded "A10BA02", and
                // a code shorter than the id never matches.
                if (p.ATCcode.Length >= len && p.ATCcode.Substring(0, len) == s)
                {
                    // A later product in an already-scored ATC group gets -5 instead of the full
                    // provision score.
                    if(addScoreEntries && alreadyUsed)
                    {
                        Score score = ScriptableObject.CreateInstance<Score>();
                        score.setScore(-5, SafeLocalize.Localize("ScoreCard/Dispensed same group"), false);
                        Globals.scenario.AddScoreEvent(score, LocalizationManager.GetTranslation("ScoreCard/Gave", true) + " " + p.objectName);
                    }
                    if(addScoreEntries && !alreadyUsed)
                    {
                        ScoreLabel(p);
                        ScoreDoseAdministration(p);
                        Globals.scenario.AddScoreEvent(provisionScore, LocalizationManager.GetTranslation("ScoreCard/Gave", true) + " " + p.objectName);
                        // Set only when scoring was requested, so evaluations with addScoreEntries
                        // false leave the group open.
                        alreadyUsed = true;
                    }
                    // this product is in the required group
                    return true;
                }
            }
            // product not in accepted group
            return false;
        }

        /// <summary>
        /// Scores the label of the passed product against this ProductProvision.
        /// </summary>
        /// <param name="p">The product to score.</param>
        protected void ScoreLabel(TakeableProduct p)
        {
            if (this != null)
            {
                // A null label on the product returns null from CheckInstructions, so nothing is
                // recorded.
                Score score = CheckInstructions(p.instructionsLabel);
                if (score != null)
                {
                    Globals.scenario.AddScoreEvent(score, "Labelled: " + p.objectName);
                }
            }
        }

        /// <summary>
        /// Records the dose check in the scorecard, naming this provision's npc when one is set.
        /// </summary>
        protected void ScoreDoseAdministration(TakeableProduct p)
        {
            if (this != null)
            {
                Score score = CheckDoseAdministration(p);
                if (score != null)
                {
                    if (npc != null)
                    {
                        Globals.scenario.AddScoreEvent(score, SafeLocalize.Localize("Dose Administration/Administered Dose") + ": " + p.objectName + "->" + npc.objectName);
                    }
                    else
                    {
                        Globals.scenario.AddScoreEvent(score, SafeLocalize.Localize("Dose Administration/Administered Dose") + ": " + p.objectName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the score for administering the passed TakeableProduct, based on the administering dose & route.
        /// </summary>
        /// <param name="tp">The product ot check.</param>
        /// <returns>The Score of the matching DoseAdministration, a penalty Score if none matches, or null if there are no dose administrations.</returns>
        public EvleNor.Score CheckDoseAdministration(TakeableProduct tp)
        {
            foreach (DictionaryEntry pair in doseAdministration)
            {
                DoseAdministration da = pair.Value as DoseAdministration;
                // The first matching dose in insertion order wins, so ordering decides which score
                // applies when several match.
                if (da.Matches(tp.administeringDose, tp.administeringRoute))
                {
                    return da.score;
                }
            }
            // With dose options defined but none matching, the result is -5; with none defined,
            // dose is not scored.
            if (doseAdministration.Count > 0)
            {
                Score score = ScriptableObject.CreateInstance<Score>();
                score.setScore(-5, SafeLocalize.Localize("Dose Administration/Incorrect dose administered"), false);
                return score;
            }
            return null;
        }

    } // ProductProvision

} // namespace
