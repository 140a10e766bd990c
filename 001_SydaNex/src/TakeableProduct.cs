using System;
using EvleNor;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using EvleNor.Helpers;
using I2.Loc;

namespace SydaNex
{
    /// <summary>
    /// A product that is drug product, i.e. something that can be given to a patient.
    /// </summary>
    public class TakeableProduct : TakeableObject, IEquatable<TakeableProduct>
    {
        /// <summary>
        /// The product ID.
        /// </summary>
        public string id = "";
        /// <summary>
        /// The display friendly name of this product.
        /// </summary>
        public string productName = "";
        /// <summary>
        /// The generic components of the drug (e.g. metforin 500mg + sitagliptan 75mg)
        /// </summary>
        public List<DrugComponent> components = new List<DrugComponent>();
        /// <summary>
        /// The ATC code of this product.
        /// </summary>
        public string ATCcode = "";
        /// <summary>
        /// The dosage form this product (e.g. Tablet)
        /// </summary>
        public string form = "Tablet";
        /// <summary>
        /// The pack size of this product
        /// </summary>
        public string packSize = "";
        /// <summary>
        /// The shelf on which this product should be stocked (starting from 0)
        /// </summary>
        public int shelf = 0;
        /// <summary>
        /// A reason text associated with this product.
        /// </summary>
        public string reason;
        /// <summary>
        /// The default score for giving away this product (e.g. for giving a cat food instead of anti-inflammatory).
        /// </summary>
        public Score defaultScore;
        /// <summary>
        /// For UI elements -- sets the displayed patient name on the box.
        /// </summary>
        public string patientName;
        /// <summary>
        /// For UI elements -- sets the directions for use on the box (e.g. "Take 1 twice a day")
        /// </summary>
        public string instructions;
        /// <summary>
        /// The actual InstructionsLabel generated for this product. Used for scoring. 
        /// </summary>
        public InstructionsLabel instructionsLabel;
        /// <summary>
        /// Whether this product is new to the current encounter.
        /// </summary>
        public bool isNew;
        /// <summary>
        /// Whether this product can be selected for dose administration. Used for marking medication as Over The Counter.
        /// </summary>
        public bool canAdminister = false;
        /// <summary>
        /// Set by the administer menu option; it turns the next UseOn into a dose administration
        /// instead of the default use.
        /// </summary>
        bool isAdministering;
        public float administeringDose;
        public int administeringRoute;
        public InteractiveNPC npc; // the npc that this takeable product is currenty adminstered too

        /// <summary>
        /// Implementation of the MonoBehaviour Awake() method. Called on prefab instantiation once.
        /// At prefab instantiation time, ensures that this TakeableProduct is givable, and set showInDropdowns to false.
        /// </summary>
        public override void Awake()
        {

            // Set before base.Awake, so the base setup sees the product as givable and hidden from
            // dropdowns.
            shownInDropdowns = false;
            givable = true;
            isAdministering = false;
            base.Awake();
        }

        /// <summary>
        /// Gets the relevant context menu options for this TakeableProduct -- replaces use with eating.
        /// </summary>
        /// <param name="fetchAll">Check TakeableObject for behavior</param>
        /// <returns>Key value pairs of Display names to the function to call. Call them by passing the target interactive object.</returns>
        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);
            // Replaces the inherited "use" handler with eat, which a product treats as sampling.
            if ((canUse || fetchAll) && options.ContainsKey("use"))
            {
                options.Remove("use");
                options.Add("use", eat);
            }
            // Because of operator precedence this reads (!isTaken && canTake) || fetchAll.
            if ((!isTaken && canTake || fetchAll) && options.ContainsKey("take"))
            {
                options.Remove("take");
                options.Add("take", takeProduct);
            }
            // "use with" is always removed from the menu; administering is offered only for
            // products flagged canAdminister.
            options.Remove("use with");
            if (canAdminister)
            {
                options.Add("administer", administer);
            }
            return options;
        }

        /// <summary>
        /// Context menu option for administering this TakeableProduct. Makes the context menu carry this product and marks it as being administered.
        /// </summary>
        /// <param name="target">The object to apply this product against -- the function doesn't depend on it but it collects it for Use With functionality.</param>
        /// <returns>A text display string.</returns>
        public string administer(InteractiveObject target = null)
        {
            Globals.contextMenu.carrying = this;
            isAdministering = true;
            return "";
        }


        /// <summary>
        /// Context menu option for eating this TakeableProduct. For the drug TakeableProduct, serves to add score for eating, play the Swallow sound,
        /// apply the product's image effects and log the action.
        /// </summary>
        /// <param name="target">The object to apply this product against -- the function doesn't do anything with this so it can be null.</param>
        /// <returns>Text display string.</returns>
        public string eat(InteractiveObject target = null)
        {
            
            // Sampling costs three times the product's default score, so a default of -2 records
            // -6.
            Globals.scenario.AddScoreEvent(defaultScore.score * 3, LocalizationManager.GetTranslation("ScoreCard/Youre not meant to sample", true), LocalizationManager.GetTranslation("Functions/used", true) + " " + displayName, false);
            if (Globals.sfxManager != null)
            {
                Globals.sfxManager.PlaySfx("Swallow");
            }
            if (PharmacyGlobals.pharmacyImageEffectsManager != null)
            {
                PharmacyGlobals.pharmacyImageEffectsManager.ProcessProduct(this);
            }
            Globals.sessionManager.LogAction("used product", objectName);
            return LocalizationManager.GetTranslation("Functions/used", true) + " " + displayName;
        }

        /// <summary>
        /// Copies the game state of the argument product to this instantiated drug product prefab.
        /// </summary>
        /// <param name="product">The product to copy.</param>
        public virtual void CopyFrom(TakeableProduct product)
        {
            examineText = product.examineText;
            objectName = product.objectName;
            id = product.id;
            // The components list is shared with the source product rather than duplicated, so
            // edits show up in both.
            components = product.components;
            form = product.form;
            packSize = product.packSize;
            defaultScore = product.defaultScore;
            ATCcode = product.ATCcode;

            shelf = product.shelf;
            productName = product.productName;

            canAdminister = product.canAdminister;

            patientName = product.patientName;
            instructions = product.instructions;
            // The label object is shared too, so scoring either product reads the same
            // InstructionsLabel.
            instructionsLabel = product.instructionsLabel;

        }

        /// <summary>
        /// Implementation of IEquatable, compares whether passed TakeableProduct and this TakeableProduct have the same object name.
        /// </summary>
        /// <param name="product2">The product to compare to.</param>
        /// <returns>True if equal.</returns>
        public bool Equals(TakeableProduct product2)
        {
            // Equality goes only by objectName, which includes the pack size, so one drug in two
            // pack sizes is unequal; a null argument throws.
            return objectName.Equals(product2.objectName);
        }

        /// <summary>
        /// Populates the state of this prefab based on a passed medication XmlNode element, including its drug components from the details/detail nodes.
        /// </summary>
        /// <param name="node">The XmlNode element to construct this from.</param>
        public void LoadFromXml(XmlNode node)
        {
            if (node != null)
            {
                id = XmlHelper.CheckAndSetString(node, "@id", false);
                shelf = XmlHelper.CheckAndSetInt(node, "shelf", false);
                ATCcode = XmlHelper.CheckAndSetString(node, "ATCcode", false);

                packSize = XmlHelper.CheckAndSetString(node, "pack_size", false);

                // Pack size is appended so products differing only by pack get separate names,
                // e.g. "Name [28]".
                objectName = XmlHelper.CheckAndSetString(node, "name", false) + " [" + packSize + "]";
                displayName = objectName;
                productName = XmlHelper.CheckAndSetString(node, "name", false);

                form = XmlHelper.CheckAndSetString(node, "form", false);

                defaultScore = ScriptableObject.CreateInstance<Score>();
                defaultScore.setScore(XmlHelper.CheckAndSetInt(node, "default_score", false), LocalizationManager.GetTranslation("ScoreCard/Wrong product", true), false);

                // canAdminister is only ever switched on here, so a reused instance keeps a true
                // value when the node omits it.
                if(XmlHelper.CheckAndSetInt(node, "canAdminister", true) == 1)
                {
                    canAdminister = true;
                }

                canTake = true;
                canUse = true;
                canUseWith = true;

                XmlNodeList details = node.SelectNodes("details/detail");
                // A new list is assigned instead of clearing, since a copied product may share the
                // old list.
                components = new List<DrugComponent>();

                examineText = "";
                foreach (XmlNode detail in details)
                {
                    DrugComponent dc = ScriptableObject.CreateInstance<DrugComponent>();
                    dc.LoadFromXml(detail);
                    components.Add(dc);
                    // Components are joined with " & " except after the last detail; a non-detail
                    // sibling after the last one would leave a trailing " & ".
                    if(detail.NextSibling != null)
                    {
                        examineText += dc.generic + " " + dc.strength + dc.unit + " & ";
                    }
                    else
                    {
                        examineText += dc.generic + " " + dc.strength + dc.unit;
                    }
                        

                }
            }
            else
            {
                Debug.LogError("TakeableProduct::LoadFromXml::Could not load product. Passed XmlNode was null.");
            }
        }

        /// <summary>
        /// Validates that each of the components has the generic, strength and unit fields set.
        /// </summary>
        /// <param name="errorMessage">Output parameter. Set to an error message if validation failed.</param>
        /// <returns>True if validated.</returns>
        public bool Validate(out string errorMessage)
        {
            // Check that everything is OK
            foreach (DrugComponent dr in components)
            {
                // Only null fields fail; empty strings pass validation.
                if (dr.generic == null)
                {
                    errorMessage = "Each component must have the generic field set";
                    return false;
                }
                if (dr.strength == null)
                {
                    errorMessage = "Each component must have the strength field set";
                    return false;
                }
                if (dr.unit == null)
                {
                    errorMessage = "Each component must have the unit field set";
                    return false;
                }
            }
            errorMessage = null;
            return true;
        }


        /// <summary>
        /// Adds the fields of this product and its components to the passed form.
        /// </summary>
        /// <param name="given">The WWWForm to add to.</param>
        /// <returns>The passed form with the product fields added.</returns>
		public WWWForm CreatePostData(WWWForm given)
        {
            given.AddField("name", productName);
            given.AddField("shelf", shelf.ToString());
            given.AddField("form", form);
            given.AddField("pack_size", packSize);
            // The default score sent is derived from the shelf, not read from defaultScore: shelf
            // 0 sends -1, shelf 2 sends -3.
            given.AddField("default_score", ((shelf + 1) * -1).ToString());
            given.AddField("atc", ATCcode);
            given.AddField("region", PharmacyGlobals.productDatabase.region);
            int cA = (canAdminister ? 1 : 0);
            given.AddField("canAdminister", cA);
            foreach (DrugComponent comp in components)
            {
                // Nulls are sent as empty strings so the generic, strength and unit arrays stay
                // the same length.
                given.AddField("generic[]", comp.generic == null ? "" : comp.generic);
                given.AddField("strength[]", comp.strength == null ? "" : comp.strength);
                given.AddField("units[]", comp.unit == null ? "" : comp.unit);
            }
            return given;
        }

        /// <summary>
        /// Context menu option for taking this TakeableProduct. Serves to set the status of this game object to taken and set the onscreen
        /// behavior to dangle correctly from the cursor.
        /// </summary>
        /// <param name="target">The target interactive object to use this item on -- must be passed but is unused by the function. For use with functionality.</param>
        /// <returns>A text display string.</returns>
        public virtual string takeProduct(InteractiveObject target = null)
        {
            string s = "";
            Globals.sessionManager.LogAction("took", objectName);
            // The sound, message and inventory add happen only for the player's avatar, but every
            // taker marks the product taken.
            if (interactingEntity == Globals.playerManager.avatar)
            {
                if (takeSound != null)
                {
                    AudioSource.PlayClipAtPoint(takeSound, transform.position);
                }
                else if (Globals.sfxManager != null)
                {
                    Globals.sfxManager.PlaySfx("Take");
                }
                // if tutorial mode is on display tutorial information
                if (AccessibilitySettingsMenu.tutorialMode > 0 && ControlSettingsMenu.gamerControls)
                {
                    s = displayName + " " + LocalizationManager.GetTranslation("Objects/added to your inventory", true) + " ('i').";
                }
                else
                {
                    s = displayName + " " + LocalizationManager.GetTranslation("Objects/added to your inventory", true) + ".";
                }
                Globals.playerManager.take(this);
            }
            isTaken = true;
            return s;
        }

        /// <summary>
        /// The verb to display in the Use With context menu -- "Give" when the target is a Conversationalist.
        /// </summary>
        /// <param name="target">The target object to display the Give menu option on.</param>
        /// <returns>The localized verb.</returns>
        public override string GetVerb(InteractiveObject target)
        {
            // The UnityEngine.Object implicit bool conversion makes this a non-null check after
            // the cast.
            if (target as Conversationalist)
            {
                return LocalizationManager.GetTranslation("Objects/Give", true);
            }
            return base.GetVerb(target);
        }

        public override string GetPreposition(InteractiveObject target)
        {
            if (target as Conversationalist)
            {
                return LocalizationManager.GetTranslation("Objects/to", true);
            }
            return base.GetPreposition(target);
        }

        /// <summary>
        /// If this Takeable Product is being administered, attempts to administer this to the TakeableProduct target -- else delegates to base.UseOn(target).
        /// </summary>
        /// <param name="target">The InteractiveObject target.</param>
        /// <returns>Status message for whether this product could be given.</returns>
        public override string UseOn(InteractiveObject target)
        {
            if (isAdministering)
            {
                isAdministering = false;
                PharmacyPatientNPC pp = target as PharmacyPatientNPC;
                // Anything that is not an administrable patient drops the carried product and
                // shows a refusal.
                if (pp == null || (pp != null && !pp.canBeAdministeredTo))
                {
                    Globals.contextMenu.carrying = null;
                    Globals.gameText.SetText(SafeLocalize.Localize("Menus/Dose Administration/You cant administer medicine"));
                    return "You can't administer medicine to that.";
                }
                DoseAdministrationMenu dsm = Globals.MenuGameObject.GetComponent<DoseAdministrationMenu>();
                dsm.SetPatient(pp);
                dsm.SetSelectedProduct(this);
                dsm.open(true);
                if (Globals.playerManager != null && interactingEntity == Globals.playerManager.avatar)
                {
                    // Administering by the player adds hand germs, scored against the scenario's
                    // hand hygiene setting.
                    Globals.playerManager.AddHandGerms(1.0f, Globals.scenario.scenarioManifestItem.enforceHandHygiene, "ScoreCard/Administered medicine");
                }
                // The product stops being carried, and isAdministering was cleared above so later
                // UseOn calls use the default behaviour.
                Globals.contextMenu.carrying = null; // stop carrying whatever it is we are carrying
                return "";
            }
            return base.UseOn(target);
        }

        /// <summary>
        /// Actually administers this TakeableProduct to the passed NPC (Conversationalist subclass)
        /// </summary>
        /// <param name="npc">The conversationalist to administer the product to.</param>
        public virtual void AdministerTo(Conversationalist npc)
        {
            // Only logs and hands over; the dose and route must already be set on this product.
            Debug.Log("Administering " + displayName + " to " + npc.displayName + " " + administeringDose.ToString() + "//" + administeringRoute.ToString());
            npc.ReceiveDrug(this);
        }

    } // class TakeableProduct
} // namespace
