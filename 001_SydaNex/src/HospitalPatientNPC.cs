/*
 * Holds a hospital patient's chart data on top of the pharmacy patient: text history sections, lab
 * results, notes, home medicines, allergies, image attachments, charted medications, observations
 * and an assigned bed. NetworkLoadNPCData reloads the scenario XML, finds this patient's element
 * by id and hands it to LoadHospitalPatientData, which clears and refills every collection.
 * OutputSpecificXmlTags writes the same element names back, so a saved file can be read in again.
 * LoadHistory and CreateStringEncapsulatedHistoryNode are the shared reader and writer for the
 * text sections. On spawn the patient is linked to the bed whose objectName matches bedAssigned.
 * Whenever its menu options are built, it pushes itself onto the patient chart of each dispensing
 * computer that has one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;
using System.Xml;
using System.Xml.XPath;

using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{
    // Unlike PharmacyPatientNPC, this is not following a prescription for medicines
    // Rather it has lots of medicines being charted which change at runtime
    public class HospitalPatientNPC : PharmacyPatientNPC
    {
        /// <summary>
        /// LoadHistory reads each text section from the child element with the same name, and
        /// CreateStringEncapsulatedHistoryNode writes it back; the same list object is cleared and
        /// reused on every load.
        /// </summary>
        public List<StringEncapsulator> historyOfPresentIllness = new List<StringEncapsulator>();
        public List<StringEncapsulator> socialHistory = new List<StringEncapsulator>();
        public List<StringEncapsulator> familyHistory = new List<StringEncapsulator>();
        public List<StringEncapsulator> physicalExam = new List<StringEncapsulator>();
        public List<StringEncapsulator> initialDiagnosis = new List<StringEncapsulator>();
        public List<StringEncapsulator> initialPlan = new List<StringEncapsulator>();
        /// <summary>
        /// Keyed by each result's hash code. OrderedDictionary keeps insertion order, so the
        /// integer-indexed loop in OutputSpecificXmlTags writes results in the order they were
        /// loaded.
        /// </summary>
        public OrderedDictionary laboratoryResults = new OrderedDictionary();
        public List<StringEncapsulator> medicalHistory = new List<StringEncapsulator>();
        public List<StringEncapsulator> homeMedicines = new List<StringEncapsulator>();
        /// <summary>
        /// Keyed the same way as laboratoryResults; values may be ChartedMedication subclasses,
        /// chosen from each element's class when loaded.
        /// </summary>
        public OrderedDictionary chartedMedications = new OrderedDictionary();
        public List<StringEncapsulator> allergies = new List<StringEncapsulator>();
        public List<PatientNote> patientNotes = new List<PatientNote>();
        public OrderedDictionary chartedObservations = new OrderedDictionary();

        /// <summary>
        /// Each entry is parsed from the image child of an imageAttachment element, and
        /// PatientImageForm removes entries from this list directly.
        /// </summary>
        public List<ImageResponse> imageAttachments = new List<ImageResponse>();

        /// <summary>
        /// DoSpawnActions matches this against InteractiveHospitalBed.objectName; on load an empty
        /// value becomes "none", which means no bed.
        /// </summary>
        public string bedAssigned;
        /// <summary>
        /// Runs the base load first, then reads the scenario file again to pick up the
        /// hospital-only elements of the same NPC element.
        /// </summary>
        public override void NetworkLoadNPCData(string xPath, string npcID)
        {
            base.NetworkLoadNPCData(xPath, npcID);

            XmlHelper xmlIn = new XmlHelper();
            // A null resolver stops the XML reader from fetching external DTDs or entities
            // referenced by the scenario file.
            xmlIn.XmlResolver = null;
            string xFile = Globals.scenario.xmlFilename;
            // A missing file or invalid XML is only logged, so no exception leaves this method
            // from the load step.
            try
            {
                xmlIn.Load(xFile);
            }
            catch (System.IO.FileNotFoundException)
            {
                Debug.Log($"HospitalPatientNPC::NetworkLoadNPCData:: Could not load {xFile}");
            }
            catch (XmlException ex)
            {
                Debug.Log($"HospitalPatientNPC::NetworkLoadNPCData:: Invalid XML in {xFile}");
                Debug.LogException(ex);
            }
            // Appends an id predicate: for example, xPath "//npc" with npcID "p1" gives
            // "//npc[@id='p1']". If nothing matches, current is null and LoadHospitalPatientData
            // returns without changing any field.
            string desiredPath = xPath + $@"[@id='{npcID}']";
            XmlNode current = xmlIn.SelectSingleNode(desiredPath);
            LoadHospitalPatientData(current);
        }

        /// <summary>
        /// Each section clears its collection before filling it, so calling this twice replaces the
        /// data rather than appending to it.
        /// </summary>
        public virtual void LoadHospitalPatientData(XmlNode current)
        {
            // A null node leaves every collection and bedAssigned as they were before the call.
            if (current == null) return;
            historyOfPresentIllness = LoadHistory(historyOfPresentIllness, current, "historyOfPresentIllness", "history");
            socialHistory = LoadHistory(socialHistory, current, "socialHistory", "history");
            familyHistory = LoadHistory(familyHistory, current, "familyHistory", "history");
            physicalExam = LoadHistory(physicalExam, current, "physicalExam", "history");
            initialDiagnosis = LoadHistory(initialDiagnosis, current, "initialDiagnosis", "history");
            initialPlan = LoadHistory(initialPlan, current, "initialPlan", "history");
            bedAssigned = XmlHelper.CheckAndSetString(current, "bedAssigned");
            if (bedAssigned == "")
            {
                bedAssigned = "none";
            }

            // Results come from the labResult children of laboratoryResults; each becomes a new
            // ScriptableObject that parses its own element.
            laboratoryResults.Clear();
            XmlNode labResultsList = current.SelectSingleNode("laboratoryResults");
            if (labResultsList != null)
            {
                foreach (XmlNode n in labResultsList.SelectNodes("labResult"))
                {
                    LaboratoryResult sc = ScriptableObject.CreateInstance<LaboratoryResult>();
                    sc.LoadFromXml(n);
                    // OrderedDictionary.Add throws if a key is already present, so two results
                    // with the same hash code stop the load here.
                    laboratoryResults.Add(sc.GetHashCode(), sc);
                }
            }

            patientNotes.Clear();
            XmlNode notesList = current.SelectSingleNode("patientNotes");
            if(notesList != null)
            {
                foreach (XmlNode n in notesList.SelectNodes("patientNote"))
                {
                    PatientNote pn = ScriptableObject.CreateInstance<PatientNote>();
                    pn.LoadFromXml(n);
                    patientNotes.Add(pn);
                }
            }

            // Unlike the first six sections, these look for their own item element names; a
            // section whose items use another name yields only its plain text, or nothing.
            medicalHistory = LoadHistory(medicalHistory, current, "medicalHistory", "historyItem");
            homeMedicines = LoadHistory(homeMedicines, current, "homeMedicines", "homeMedicinesItem");
            allergies = LoadHistory(allergies, current, "allergies", "allergy");

            imageAttachments.Clear();
            XmlNode imageNode = current.SelectSingleNode("imageAttachments");
            if (imageNode != null) {
                foreach(XmlNode n in imageNode.SelectNodes("imageAttachment"))
                {
                    ImageResponse sc = ScriptableObject.CreateInstance<ImageResponse>();
                    // The ImageResponse is parsed from the inner image element;
                    // OutputSpecificXmlTags rebuilds the imageAttachment wrapper around it.
                    sc.LoadFromXml(n.SelectSingleNode("image"));
                    imageAttachments.Add(sc);
                }
            }

            chartedMedications.Clear();
            XmlNode chartedMedicationsList = current.SelectSingleNode("chartedMedications");
            if (chartedMedicationsList != null)
            {
                string classType;
                foreach (XmlNode n in chartedMedicationsList.SelectNodes("chartedMedication"))
                {
                    // "regular_charted_medication" and "au_pbs_regular" select subclasses, and any
                    // other class value falls back to the base ChartedMedication.
                    classType = ChartedMedication.ReadClass(n);

                    ChartedMedication cm;
                    switch (classType)
                    {
                        case ("regular_charted_medication"):
                            cm = ScriptableObject.CreateInstance<Regular_ChartedMedication>();
                            break;

                        case ("au_pbs_regular"):
                            cm = ScriptableObject.CreateInstance<AU_PBS_Regular_ChartedMedication>();
                            break;

                        default:
                            cm = ScriptableObject.CreateInstance<ChartedMedication>();
                            break;
                    }
                    
                    cm.LoadFromXml(n);
                    chartedMedications.Add(cm.GetHashCode(), cm);
                }
            }

            chartedObservations.Clear();
            XmlNode observationsList = current.SelectSingleNode("chartedObservations");
            if (observationsList != null)
            {
                string classType;
                foreach (XmlNode n in observationsList.SelectNodes("observation"))
                {
                     // classType is reset to empty for each element, so the switch always reaches
                     // default and every observation is created as a plain ChartedObservation.
                     classType = "";

                    ChartedObservation co;
                    switch (classType)
                    {
                        default:
                            co = ScriptableObject.CreateInstance<ChartedObservation>();
                            break;
                    }

                    co.LoadFromXml(n);
                    chartedObservations.Add(co.GetHashCode(), co);
                }
            }
        }

        /// <summary>
        /// Calls the base writer first, then appends this patient's elements in a fixed order.
        /// LoadHospitalPatientData finds each element by name, so this order does not affect
        /// reading it back.
        /// </summary>
        protected override void OutputSpecificXmlTags(XmlHelper xmlOut, XmlNode parentNode)
        {
            base.OutputSpecificXmlTags(xmlOut, parentNode);

            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "historyOfPresentIllness", historyOfPresentIllness));
            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "socialHistory", socialHistory));
            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "familyHistory", familyHistory));
            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "physicalExam", physicalExam));
            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "initialDiagnosis", initialDiagnosis));
            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "initialPlan", initialPlan));
            // Written even when it holds "none", and the next load keeps that value as no bed.
            XmlNode xBedAssigned = xmlOut.CreateElement("bedAssigned");
            xBedAssigned.InnerText = bedAssigned;
            parentNode.AppendChild(xBedAssigned);

            XmlNode labResultsList = xmlOut.CreateElement("laboratoryResults");
            for (int i = 0; i < laboratoryResults.Count; i++)
            {
                // OrderedDictionary's int indexer is positional, so this reads values in insertion
                // order rather than looking them up by hash-code key.
                XmlNode xML = (laboratoryResults[i] as LaboratoryResult).ToXml(xmlOut);
                labResultsList.AppendChild(xML);
            }
            parentNode.AppendChild(labResultsList);

            XmlNode notesList = xmlOut.CreateElement("patientNotes");
            foreach(PatientNote pn in patientNotes)
            {
                XmlNode xML = pn.ToXml(xmlOut);
                notesList.AppendChild(xML);
            }
            parentNode.AppendChild(notesList);

            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "medicalHistory", medicalHistory));
            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "homeMedicines", homeMedicines));
            parentNode.AppendChild(CreateStringEncapsulatedHistoryNode(xmlOut, "allergies", allergies));

            XmlNode imageAttachmentsNode = xmlOut.CreateElement("imageAttachments");
            foreach (ImageResponse imgR in imageAttachments)
            {
                // Each image is wrapped in an imageAttachment element because the loader looks for
                // an image child inside imageAttachment.
                XmlNode image = xmlOut.CreateElement("imageAttachment");
                image.AppendChild(imgR.ToXml(xmlOut));
                imageAttachmentsNode.AppendChild(image);
            }
            parentNode.AppendChild(imageAttachmentsNode);

            XmlNode chartedMedicationsList = xmlOut.CreateElement("chartedMedications");
            for(int i = 0; i < chartedMedications.Count; i++)
            {
                ChartedMedication cm = chartedMedications[i] as ChartedMedication;
                chartedMedicationsList.AppendChild(cm.ToXml(xmlOut));
            }
            parentNode.AppendChild(chartedMedicationsList);

            XmlNode chartedObservationsList = xmlOut.CreateElement("chartedObservations");
            for (int i = 0; i < chartedObservations.Count; i++)
            {
                ChartedObservation co = chartedObservations[i] as ChartedObservation;
                chartedObservationsList.AppendChild(co.ToXml(xmlOut));
            }
            parentNode.AppendChild(chartedObservationsList);
        }

        /// <summary>
        /// After the base spawn steps, a real bed name links the patient to the first
        /// InteractiveHospitalBed in the scene whose objectName matches. If none matches, an error
        /// is logged and the patient stays without a bed.
        /// </summary>
        public override void DoSpawnActions()
        {
            base.DoSpawnActions();

            if (bedAssigned != null && bedAssigned != "" && bedAssigned != "none")
            {
                foreach (InteractiveHospitalBed io in GameObject.FindObjectsOfType<InteractiveHospitalBed>())
                {
                    if (io.objectName == bedAssigned)
                    {
                        io.AssignPatient(this);
                        return;
                    }
                }

                Debug.LogError($"HospitalPatientNPC::DoSpawnActions::Failed to find bed {bedAssigned}");
            }
        }

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {

            // Update patient chart for any pharmacy dispensing computers
           foreach(InteractiveDispensingComputer dc in GameObject.FindObjectsOfType<InteractiveDispensingComputer>())
            {
                // Runs on every menu build, so each dispensing computer with a chart ends up
                // pointing at the hospital patient whose menu was built most recently.
                dc.SetPatientChart(this);
            }

            Dictionary<string, Func<InteractiveObject, string>> tempDict = base.getMenuOptions(fetchAll);
            return tempDict;
        }

        /// <summary>
        /// Clears and refills the given list and returns that same list, so callers assign it back
        /// to the field they passed in. A section holding only text, e.g.
        /// &lt;socialHistory&gt;Lives alone&lt;/socialHistory&gt;, becomes one item typed itemName.
        /// Each itemName child also becomes an item that parses itself. A missing section is logged
        /// and yields an empty list.
        /// </summary>
        protected List<StringEncapsulator> LoadHistory(List<StringEncapsulator> list, XmlNode current, string nodeName, string itemName = "history")
        {
            list.Clear();
            XmlNode node = current.SelectSingleNode(nodeName);
            // Detect a basic node (<historyOfPresentIllness>Lorem ispum</historyOfPresentIllness>)
            if(node != null && node.ChildNodes != null && node.ChildNodes.Count == 1
                && node.FirstChild.NodeType == XmlNodeType.Text)
            {
                string s = XmlHelper.CheckAndSetString(current, nodeName);
                StringEncapsulator line = ScriptableObject.CreateInstance<StringEncapsulator>();
                line.s = s;
                line.type = itemName;
                // Plain text has no dependency element, so the item gets a new expression built
                // from an empty string.
                line.dependency = ScriptableObject.CreateInstance<Expression>();
                line.dependency.CreateExpression("");
                list.Add(line);
            }

            // Check for children and get <history><line>bla bla bla</line></history>
            if (node != null)
            {
                foreach (XmlNode n in node.SelectNodes(itemName))
                {
                    StringEncapsulator sc = ScriptableObject.CreateInstance<StringEncapsulator>();
                    sc.LoadFromXml(n);
                    list.Add(sc);
                }
            }
            else
            {
                Debug.Log("HospitalPatientNPC::LoadHistory::Missing historyNode " + nodeName);
            }
            return list;
        }

        /// <summary>
        /// Builds one element named nodeName that holds each item's own XML. An empty list still
        /// yields an empty element, which LoadHistory reads back as an empty section without
        /// logging.
        /// </summary>
        protected XmlNode CreateStringEncapsulatedHistoryNode(XmlHelper xmlOut, string nodeName, List<StringEncapsulator> list)
        {
            XmlNode UISList = xmlOut.CreateElement(nodeName);
            foreach (StringEncapsulator sc in list)
            {
                XmlNode xML = sc.ToXml(xmlOut);
                UISList.AppendChild(xML);
            }
            return UISList;
        }
    }
}
