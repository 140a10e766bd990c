/*
 * Holds a pharmacy patient's scenario data and reacts to products handed to or administered to the
 * patient. NetworkLoadNPCData reads the scenario XML and starts LoadPharmacyPatientData, which
 * waits for the product database and fills attachments, names, product provision rules,
 * prescriptions, dispensing history and notes; ready is false until that load finishes, and
 * OutputSpecificXmlTags writes the same elements back out. Given and ReceiveDrug take a product
 * from the player's inventory, record it in productsProvided, raise scenario events and, in edit
 * mode, check it against the rules. AssessProductSuitability and
 * GetDoseAdministrationProductProvisionResponse both walk productProvisionRules in insertion order
 * and act on the first rule that matches. Attachments are applied on spawn and reset on unload or
 * disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;
using EvleNor;
using EvleNor.Helpers;
using SydaNex.Helpers;
using System.Xml;
using I2.Loc;

namespace SydaNex
{
    public class PharmacyPatientNPC : InteractiveNPC
    {
        public string givenNames;

        public string lastName;

        public string notes = "";

        /// <summary>
        /// provided_product rules are keyed by the rule's hash code, while specific_product and
        /// atc_product rules are keyed by their XML id. Insertion order sets priority, because
        /// every lookup stops at the first matching rule.
        /// </summary>
        public OrderedDictionary productProvisionRules = new OrderedDictionary();

        public List<Prescription> prescriptions = new List<Prescription>();

        public List<DispensingHistoryItem> dispensingHistory = new List<DispensingHistoryItem>();

        /// <summary>
        /// Holds the products received since the last load; EvaluateProvidedProducts scores each of
        /// them.
        /// </summary>
        public List<TakeableProduct> productsProvided = new List<TakeableProduct>();

        /// <summary>
        /// Has one slot per name in Attachment.Types. Slot i-1 holds the attachment whose type
        /// value is i, as set by BlankAttachments and by the XML loader.
        /// </summary>
        public Attachment[] attachments = new Attachment[Enum.GetNames(typeof(Attachment.Types)).Length];

        public Transform pulseOximeterMountPoint;

        // Mixamo names: mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm/mixamorig:LeftForeArm/mixamorig:LeftHand/mixamorig:LeftHandRing1

        public Transform bpCuffMountPoint;
        // Mixamo names: mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm

        public Transform oxygenMaskMountPoint;
        // Mixamo names: mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck/mixamorig:Head

        public Transform IVCannulaMountPoint;
        // Mixamo names: mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm

        public Transform ecgProbe1MountPoint;
        // Mixamo names: mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2

        public static List<PharmacyPatientNPC> allPharmacyPatients = new List<PharmacyPatientNPC>();

        /// <summary>
        /// Adds the patient to the static list unless it is the narrator, and shows the tap
        /// tutorial for at most one patient. It then resolves each mount point left unset, trying
        /// the rig path from the root first and then under an Armature child. base.Awake is called
        /// last, after the mount points are resolved.
        /// </summary>
        public override void Awake()
        {
            if (name != "NARRATOR" && npcID != "narrator" && !allPharmacyPatients.Contains(this))
            {
                allPharmacyPatients.Add(this);
            }

            if (displayTutorialMessage)
            {
                tutorialMessagePrefab = Resources.Load("Tutorial Instructions Tap Patient") as GameObject;

                // tutorialTapPatientCount is static, so across all patients only the first one
                // that qualifies gets the instruction.
                if (AccessibilitySettingsMenu.tutorialMode > 0 && tutorialTapPatientCount == 0)
                {
                    GameObject hit = Instantiate(tutorialMessagePrefab);

                    hit.transform.SetParent(transform, false);
                    hit.transform.position = transform.position + new Vector3(0, 1.9f, 0);
                    tutorialTapPatientCount++;
                }
            }

            productsProvided.Clear();

            if (pulseOximeterMountPoint == null)
            {
                pulseOximeterMountPoint = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm/mixamorig:LeftForeArm/mixamorig:LeftHand/mixamorig:LeftHandRing1");
                if (pulseOximeterMountPoint == null)
                {
                    pulseOximeterMountPoint = transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm/mixamorig:LeftForeArm/mixamorig:LeftHand/mixamorig:LeftHandRing1");
                }
            }
            if (bpCuffMountPoint == null)
            {
                bpCuffMountPoint = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm");
                if (bpCuffMountPoint == null)
                {
                    bpCuffMountPoint = transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm");
                }
            }
            if (oxygenMaskMountPoint == null)
            {
                oxygenMaskMountPoint = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck/mixamorig:Head/MouthMountPoint");
                if (oxygenMaskMountPoint == null)
                {
                    oxygenMaskMountPoint = transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:Neck/mixamorig:Head/MouthMountPoint");
                }
                // If neither fixed path exists, any descendant named MouthMountPoint is used, at
                // any depth.
                if (oxygenMaskMountPoint == null)
                {
                    oxygenMaskMountPoint = transform.FindRecursively(x => x.name == "MouthMountPoint");
                }
            }
            if (IVCannulaMountPoint == null)
            {
                IVCannulaMountPoint = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm");
                if (IVCannulaMountPoint == null)
                {
                    IVCannulaMountPoint = transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm");
                }
            }
            if (ecgProbe1MountPoint == null)
            {
                ecgProbe1MountPoint = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2");
                if (ecgProbe1MountPoint == null)
                {
                    ecgProbe1MountPoint = transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2");
                }
            }
            base.Awake();
        }

        /// <summary>
        /// Binds this patient to the DispensingComputerMenu each time its options are requested,
        /// then returns the base options unchanged.
        /// </summary>
        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Globals.MenuGameObject.GetComponent<DispensingComputerMenu>().SetPatient(this);

            return base.getMenuOptions(fetchAll);
        }

        public override void NetworkLoadNPCData(string xPath, string npcID)
        {
            Debug.Log("PharmacyPatientNPC::NetworkLoadNPCData:: Loading NPC data for "+ npcID);
            base.NetworkLoadNPCData(xPath, npcID);
            // A deferred base load retries through ReattemptLoad, which calls this override again.
            if (!Globals.scenario.upToDate)
                return;
            // ready stays false until LoadPharmacyPatientData finishes. That can be many frames
            // later, because the coroutine waits for the product database.
            ready = false;

            //Load in NPC properties from xml file.
            XmlHelper xmlDoc = new XmlHelper();
            string filePath = Globals.scenario.xmlFilename;

            // A missing file or invalid XML is only logged. The lookup below still runs, and if it
            // matches nothing the coroutine receives null.
            try
            {
                xmlDoc.Load(filePath);
            }
            catch (System.IO.FileNotFoundException)
            {
                Debug.Log("PharmacyPatientNPC::RpcNetworkLoadNPCData:: Could not load " + filePath);
            } catch (XmlException e)
            {
                Debug.Log("PharmacyPatientNPC::RpcNetworkLoadNPCData:: Invalid XML in " + filePath);
                Debug.LogException(e);
            }

            // Selects the element at xPath whose id attribute equals npcID; with npcID p1, the
            // predicate appended is [@id='p1'].
            string target = xPath + "[@id='" + npcID + "']";
            XmlNode current = xmlDoc.SelectSingleNode(target);
            StartCoroutine(LoadPharmacyPatientData(current));
        }

        /// <summary>
        /// Fills every slot with a detached attachment so that each index holds an object. The type
        /// for slot i-1 is cast from i, so the Attachment.Types values are taken to run from 1 up
        /// to the enum's name count.
        /// </summary>
        private void BlankAttachments()
        {
            for (int i = 1; i <= attachments.Length; i++)
            {
                Attachment a = ScriptableObject.CreateInstance<Attachment>();
                a.type = (Attachment.Types)i;
                a.isAttached = false;
                attachments[i-1] = a;
            }
        }

        /// <summary>
        /// Attachments are reset and reloaded before the database wait, and everything else is
        /// loaded after it. With a null node only the blank attachments are set, and ready still
        /// ends true.
        /// </summary>
        private IEnumerator LoadPharmacyPatientData(XmlNode current)
        {
            // Start by initialising attachments to blanks.
            BlankAttachments();
            // Now create actual attachments.
            if (current != null)
            {
                // A loaded attachment replaces the blank in the slot for its type. If two entries
                // share a type, the later one stays.
                foreach (XmlNode a in current.SelectNodes("attachment"))
                {
                    Attachment attachment = ScriptableObject.CreateInstance<Attachment>();
                    attachment.LoadFromXml(a);
                    attachments[(int)attachment.type-1] = attachment;
                }
            }
            // Wait around until the database has loaded.
            float waitTime = 0.0f;
            // Polls every 0.1 s, adding the nominal 0.1 to waitTime each time. After about 150
            // polls an error box appears and loading carries on without the database.
            while (!PharmacyGlobals.productDatabase.ready) // wait around until the database has loaded.
            {
                waitTime += 0.1f;
                if (waitTime > 15f) // if it hasn't had time to load after the timeout period, just give up.
                {
                    Menu.DisplayErrorMessage("Product database has not loaded after 15 seconds. Giving up.", "Error", false);
                    break;
                }
                yield return new WaitForSeconds(0.1f); // then check if it's loaded yet.
            }
            // Now get back onto loading the action.
            if (current != null)
            {
                givenNames = XmlHelper.CheckAndSetString(current, "given_names");
                lastName = XmlHelper.CheckAndSetString(current, "last_name");

                // The provision rules are cleared and rebuilt only when an action element exists;
                // without one, the rules already held are kept.
                if (current.SelectSingleNode("action") != null)
                {
                    XmlNode productsNode = current.SelectSingleNode("action").SelectSingleNode("products");
                    if (productsNode == null)
                    {
                        Debug.Log("PharmacyPatientNPC::RpcNetworkLoadNPCData::Couldn't find a products node.");
                        // The new element is never appended to the document. Its selections return
                        // empty lists, so the rules are cleared and stay empty.
                        productsNode = current.OwnerDocument.CreateElement("products");
                    }

                    // First do a check for products provided by the Product Provision Event ruleset: provided_product
                    XmlNodeList provisions = productsNode.SelectNodes("provided_product");
                    productProvisionRules.Clear();
                    // provided_product rules are the only ones given this npc, and they are
                    // inserted first, so they are checked before any specific_product or
                    // atc_product rule.
                    foreach (XmlNode ppevent in provisions)
                    {
                        string id = XmlHelper.CheckAndSetString(ppevent, "@id");
                        ProductProvision pp = ScriptableObject.CreateInstance<ProductProvision>();
                        pp.LoadFromXml(ppevent);
                        pp.npc = this;
                        try
                        {
                            // Add a new provision to the ordered dictionary.
                            productProvisionRules.Add(pp.GetHashCode(), pp);
                        }
                        catch (ArgumentException e)
                        {
                            Debug.Log("PharmacyPatientNPC::NetworkLoadNPCData::Failed loading provided_product provision event: " + id + ", " + ppevent.InnerText);
                            Debug.LogException(e);
                        }
                    }

                    // Now a similar check for specific_product: products
                    foreach (XmlNode sp in productsNode.SelectNodes("specific_product"))
                    {
                        string id = XmlHelper.CheckAndSetString(sp, "@id");
                        ProductProvision pp = ScriptableObject.CreateInstance<ProductProvision>();
                        pp.LoadFromXml(sp);

                        try
                        {
                            // specific_product and atc_product ids share one key space, so an
                            // atc_product whose id equals an earlier specific_product id is
                            // rejected below.
                            productProvisionRules.Add(id, pp);
                        }
                        catch (ArgumentException e)
                        {
                            Debug.Log("PharmacyPatientNPC::NetworkLoadNPCData::Failed loading specific_product provision event: " + id + ", " + pp.name);
                            Debug.LogException(e);
                        }
                    }

                    // Now a similar check for atc_product: products
                    foreach (XmlNode sp in productsNode.SelectNodes("atc_product"))
                    {
                        string id = XmlHelper.CheckAndSetString(sp, "@id");
                        ProductProvision pp = ScriptableObject.CreateInstance<ProductProvision>();
                        pp.LoadFromXml(sp);
                        try
                        {
                            // A duplicate id is logged and the later rule is dropped.
                            productProvisionRules.Add(id, pp);
                        }
                        catch (ArgumentException e)
                        {
                            Debug.Log("PharmacyPatientNPC::NetworkLoadNPCData::Failed loading atc_product provision event: " + id + ", " + pp.name);
                            Debug.LogException(e);
                        }
                    }
                }

                // Each loaded prescription is also appended to the shared
                // PharmacyScenario.allPrescriptions list. This method does not remove earlier
                // entries from that list.
                prescriptions.Clear();
                XmlNodeList prescriptionNodes = current.SelectNodes("prescription");
                if (prescriptionNodes != null)
                {
                    foreach (XmlNode prescriptionNode in prescriptionNodes)
                    {
                        Prescription p = ScriptableObject.CreateInstance<Prescription>();
                        p.LoadFromXml(prescriptionNode);
                        prescriptions.Add(p);
                        PharmacyScenario.allPrescriptions.Add(p);
                        Debug.Log(this.id + ": Loaded prescription");
                    }
                }

                dispensingHistory.Clear();
                XmlNodeList dispensingHistoryNodes = current.SelectNodes("dispensing_history");
                if (dispensingHistoryNodes != null)
                {
                    foreach (XmlNode dispensingNode in dispensingHistoryNodes)
                    {
                        DispensingHistoryItem dispensingItem = ScriptableObject.CreateInstance<DispensingHistoryItem>();
                        dispensingItem.LoadFromXml(dispensingNode);
                        dispensingHistory.Add(dispensingItem);
                    }
                }

                notes = XmlHelper.CheckAndSetString(current, "notes", true);

                // Clearing productsProvided at the end of a load means that products given before
                // a reload are not evaluated afterwards.
                productsProvided.Clear();
            }

            // ready is set even when the node was null or the database wait timed out.
            ready = true;
            yield return null;
        }

        /// <summary>
        /// Only the exact types TakeableProduct, PhysicalTakeableProduct and
        /// ManualPhysicalTakeableProduct take the product path, because GetType is compared for
        /// equality. Any other type goes to base.Given.
        /// </summary>
        public override void Given(TakeableObject t)
        {
            if (t.GetType() == typeof(TakeableProduct) || t.GetType() == typeof(PhysicalTakeableProduct) || t.GetType() == typeof(ManualPhysicalTakeableProduct))
            {
                // A dead patient refuses the product before it is removed from the inventory, so
                // the player keeps it.
                if (attackableEntity != null && attackableEntity.dead) // patient is dead
                {
                    return;
                }

                TakeableProduct p = t as TakeableProduct;

                if (npcText != null)
                {
                    SpeechLine sl = new SpeechLine();
                    sl.text = "Thanks.";
                    npcText.SetTextOverride(sl);
                }
                if (animator != null)
                {
                    animator.SetTrigger("happy_hand_gesture");
                }

                Globals.playerManager.inventory.Remove(t);
                if (p != null)
                {
                    productsProvided.Add(p);
                }
                // In edit mode the rules are checked without score entries, so the editor can be
                // offered when nothing matches. Scoring is left to EvaluateProvidedProducts.
                if (Scenario.editMode)
                {
                    AssessProductSuitability(p, addScoreEntries:false);
                }
                // Two event names are raised for the same action, then one event per drug
                // component. With npcID p1 and a component whose generic is g, the last event is
                // p1.g.given.
                Globals.scenario.NotifyEvents(npcID + ".given_product");
                Globals.scenario.NotifyEvents(npcID + ".product_given");

                foreach (DrugComponent dc in p.components)
                {
                    Globals.scenario.NotifyEvents(npcID + "." + dc.generic + ".given");
                }

                t.ResetState();

                if (t.GetType() == typeof(PhysicalTakeableProduct) && t.GetType() != typeof(ManualPhysicalTakeableProduct)) // Manual products must persist, so the user can interact with the instructions even after the player asks the NPC about them.
                {
                    Destroy(t.gameObject);
                }

            }
            else
            {

                base.Given(t);
            }
        }

        /// <summary>
        /// Scores each product received since the last load against the rules, adding score
        /// entries. Products are not removed from the list, so a second call scores them again.
        /// </summary>
        public void EvaluateProvidedProducts()
        {
            foreach (TakeableProduct p in productsProvided)
            {
                AssessProductSuitability(p);
            }
        }

        /// <summary>
        /// Walks the rules in insertion order and stops at the first whose Evaluate accepts the
        /// product, so matchCount is only ever 0 or 1. For rules A, B and C where B matches, C is
        /// never evaluated and no default score is added. With no match, edit mode offers to open
        /// the provision editor with a new blank rule, and when scoring is on the product's own
        /// default score is recorded.
        /// </summary>
        protected void AssessProductSuitability(TakeableProduct p, bool addScoreEntries = true)
        {
            int matchCount = 0;
            foreach (DictionaryEntry e in productProvisionRules)
            {
                if ((e.Value as ProductProvision).Evaluate(p, addScoreEntries))
                {
                    matchCount++;
                    break;
                }
            }

            if (Scenario.editMode && matchCount == 0)
            {
                Menu.OpenConfirmBox("ConfirmBox/No match", "ConfirmBox/No Product Provision Rules Match", "ConfirmBox/Yes Label", "ConfirmBox/No Label", () =>
                {
                    EditProductProvisionMenu m = Globals.MenuGameObject.GetComponent<EditProductProvisionMenu>();
                    m.npc = this;
                    m.populator.Populate(this); // make sure all the existing product provisions and instructions are represented in the menu function list.
                    m.populator.AddNewProductProvision(); // adds a blank product provision and instruction to work on.
                    m.open(true);
                }, () => {
                    // do nothing.
                });
            }

            if (matchCount == 0 & addScoreEntries) // No match on ATC
            {
                if (p.npc != null)
                {
                    // The label names the receiving npc only when the product's npc is set.
                    // ReceiveDrug sets it; Given does not.
                    Globals.scenario.AddScoreEvent(p.defaultScore, LocalizationManager.GetTranslation("ScoreCard/Gave", true) +  ' ' + p.objectName + "->" + p.npc.objectName);
                }
                else
                {
                    Globals.scenario.AddScoreEvent(p.defaultScore, LocalizationManager.GetTranslation("ScoreCard/Gave", true) + ' ' + p.objectName);
                }
            }
        }

        private static int tutorialTapPatientCount = 0;

        /// <summary>
        /// Writes the elements that LoadPharmacyPatientData reads back, under the same names, with
        /// the rules in dictionary order. Blank attachments are non-null, so they are written as
        /// well.
        /// </summary>
        protected override void OutputSpecificXmlTags(XmlHelper xmlOut, XmlNode parentNode)
        {
            
            XmlNode givenNamesNode = xmlOut.CreateElement("given_names");
            givenNamesNode.InnerText = givenNames;
            parentNode.AppendChild(givenNamesNode);

            XmlNode lastNameNode = xmlOut.CreateElement("last_name");
            lastNameNode.InnerText = lastName;
            parentNode.AppendChild(lastNameNode);

            XmlNode actionNode = xmlOut.CreateElement("action");
            parentNode.AppendChild(actionNode);

            XmlNode productsNode = xmlOut.CreateElement("products");
            actionNode.AppendChild(productsNode);

            foreach (DictionaryEntry e in productProvisionRules)
            {
                ProductProvision pp = (e.Value as ProductProvision);
                XmlNode matchingProductNode = pp.ToXml(xmlOut);
                productsNode.AppendChild(matchingProductNode);
            }

            foreach (Prescription p in prescriptions)
            {
                parentNode.AppendChild(p.ToXml(xmlOut));
            }

            foreach (DispensingHistoryItem d in dispensingHistory)
            {
                parentNode.AppendChild(d.ToXml(xmlOut));
            }

            foreach (Attachment a in attachments)
            {
                if (a != null)
                {
                    parentNode.AppendChild(a.ToXml(xmlOut));
                }
            }

            XmlNode notesNode = xmlOut.CreateElement("notes");
            notesNode.InnerText = notes;
            parentNode.AppendChild(notesNode);
        }

        /// <summary>
        /// Copies the shared actor settings from original, but starts the pharmacy data empty: no
        /// rules, products, prescriptions, history or notes, and blank names.
        /// </summary>
        public void CloneFrom(Conversationalist original)
        {
            objectName = original.objectName;
            id = original.id;
            directory = original.directory;
            xPath = original.xPath;
            npcID = original.npcID;
            spawnOnLoad = original.spawnOnLoad;
            classType = original.classType;
            avatar = original.avatar;
            spawnPoint = original.spawnPoint;
            destinations = original.destinations;
            allDialogOptions = original.allDialogOptions;  // strings, no clone needed.
            mood = original.mood;
            allDialogClasses = original.allDialogClasses;  // class references, no clone needed
            startAnimations = original.startAnimations;
            interactions = original.interactions;
            disembodied = original.disembodied;
            productProvisionRules = new OrderedDictionary();
            productsProvided = new List<TakeableProduct>();
            prescriptions = new List<Prescription>();
            dispensingHistory = new List<DispensingHistoryItem>();
            notes = "";
            givenNames = "";
            lastName = "";
            // An actor made in the editor is loaded from no file, so its attachments start blank here.
            BlankAttachments();
        }

        /// <summary>
        /// Non-products go to the base handler. For a product, the reply is the first matching
        /// rule's dose administration response if there is one; otherwise the patient says a
        /// generic thanks and plays the pill-taking animation. Unlike Given, this sets the
        /// product's npc to this patient, and AssessProductSuitability uses that in its score
        /// label.
        /// </summary>
        public override void ReceiveDrug(InteractiveObject io)
        {
            TakeableProduct p = io as TakeableProduct;
            if (p == null)
            {
                base.ReceiveDrug(io); // this will do the appropriate stuff for non-health actions
                return;
            }

            if (attackableEntity != null && attackableEntity.dead) // patient is dead
            {
                return;
            }

            // This is null when no rule matches, or when the first matching rule has no dose
            // administration that fits the product's dose and route.
            Response response = GetDoseAdministrationProductProvisionResponse(p);
            if (response != null)
            {
                response.Fire(SafeLocalize.Localize("Dose Administration/Administered Dose") + " " + p.productName + " " + p.administeringDose);
            }
            else
            {
                if (npcText != null)
                {
                    SpeechLine sl = new SpeechLine();
                    sl.text = "Thanks.";
                    npcText.SetTextOverride(sl);
                }
                if (animator != null)
                {
                    animator.SetTrigger("taking_pill");
                }
            }
            Globals.playerManager.inventory.Remove(p);
            if (p != null)
            {
                p.npc = this;
                productsProvided.Add(p);
            }
            if (Scenario.editMode)
            {
                AssessProductSuitability(p, addScoreEntries: false);
            }
            Globals.scenario.NotifyEvents(npcID + ".administered_product");
            Globals.scenario.NotifyEvents(npcID + ".product_administered");

            // Mirrors the events raised by Given, with administered in place of given.
            foreach (DrugComponent dc in p.components)
            {
                Globals.scenario.NotifyEvents(npcID + "." + dc.generic + ".administered");
            }

            p.ResetState();

            if (p.GetType() == typeof(PhysicalTakeableProduct) && p.GetType() != typeof(ManualPhysicalTakeableProduct)) // Manual products must persist in case player asks NPC about them.
            {
                Destroy(p.gameObject);
            }

        }

        /// <summary>
        /// Checks only the first rule that accepts the product. Within it, returns the response of
        /// the first dose administration whose Matches accepts the dose and route. If rule A
        /// matches but none of its dose entries fit, a later rule B is not tried, even if it would
        /// have fit.
        /// </summary>
        protected Response GetDoseAdministrationProductProvisionResponse(TakeableProduct t)
        {
            Response response = null;

            foreach (DictionaryEntry e in productProvisionRules)
            {
                var pp = (ProductProvision)e.Value;
                if (pp.Evaluate(t, false))
                {
                    // If you are here, then one of the possible provisions matches.
                    foreach (DictionaryEntry x in pp.doseAdministration)
                    {
                        var doseAdministration = (DoseAdministration)x.Value;
                        if (doseAdministration.Matches(t.administeringDose, t.administeringRoute))
                        {
                            return doseAdministration.FindResponse(t.administeringDose, t.administeringRoute);
                        }
                    }
                    break; // only the first matching provision is evaluated against the dose administration definitions
                }
            }
            return response;
        }

        /// <summary>
        /// Attachments are applied before the base spawn actions run.
        /// </summary>
        public override void DoSpawnActions()
        {
            ApplyAttachments();
            base.DoSpawnActions();
        }

        public void ApplyAttachments()
        {
            foreach (Attachment a in attachments)
            {
                if (a != null)
                {
                    a.Apply(this);
                }
            }
        }

        /// <summary>
        /// Resets every attachment before base unloading. OnDisable resets them too, so disabling
        /// without unloading also clears them.
        /// </summary>
        public override void Unload()
        {
            foreach (Attachment a in attachments)
            {
                if (a != null)
                {
                    a.Reset();
                }
            }
            base.Unload();
        }

        public virtual void OnDisable()
        {
            foreach (Attachment a in attachments)
            {
                if (a != null)
                {
                    a.Reset();
                }
            }
        }
    }
}
