/*
 * Builds a list of lab result edit forms for a hospital patient NPC, and adds preset panels of
 * results to that patient. Populate records the patient, clears the container, creates one form
 * per entry in the patient's laboratoryResults dictionary and keeps the add-new button as the last
 * child. AddNew reads the panel chosen in the dropdown and guesses sex from the NPC's name. It
 * then builds that panel's LaboratoryResult objects with fixed default values, stores them on the
 * patient keyed by hash code, and calls Populate again to redraw the list. AddNew only stores
 * anything after Populate has run, because Populate is what sets currentNPC.
 */
using EvleNor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SydaNex
{
    /// <summary>
    /// Container of lab result forms, with an optional add-new button kept as its last child.
    /// </summary>
    public class EditLabResultsPopulator : MenuPopulator
    {
        /// <summary>
        /// Passed to each form's SetupForm. When true, Populate also treats the container's last
        /// child as the add-new button and keeps it last.
        /// </summary>
        public bool canEdit = true;
        /// <summary>
        /// Instantiated once per lab result; it must carry an EditLabResultForm component.
        /// </summary>
        public GameObject resultPrefab;
        /// <summary>
        /// Passed to ClearTransform each time the list is rebuilt.
        /// </summary>
        public int saveAmount = 1;
        /// <summary>
        /// Set by Populate and read by AddNew, which stores new results on this patient and then
        /// repopulates it.
        /// </summary>
        protected HospitalPatientNPC currentNPC;
        /// <summary>
        /// The text of its selected option picks the panel in AddNew, so option texts must read
        /// exactly like the case labels there.
        /// </summary>
        public Dropdown panelSelect;

        /// <summary>
        /// Rebuilds the container's children for the given patient. Call it again whenever the
        /// patient's results change, as AddNew does.
        /// </summary>
        public void Populate(HospitalPatientNPC npc)
        {
            currentNPC = npc;

            // Captured before clearing so the same button object can be moved behind the forms
            // created below. It stays null when editing is off, which skips the reordering.
            Transform addNewButton = null;
            if (this.canEdit)
            {
                // Expects the add-new button to be the last child when Populate runs.
                // SetAsLastSibling below keeps it last, so repeated calls find it again.
                addNewButton = this.transform.GetChild(this.transform.childCount - 1);
            }
            // Called with null and saveAmount before any new forms are created, so forms from an
            // earlier call are not stacked with the new ones.
            ClearTransform(null, this.saveAmount);

            // laboratoryResults is enumerated as a non-generic dictionary and only its values are
            // used, so form order follows the dictionary's own enumeration order.
            foreach (DictionaryEntry r in npc.laboratoryResults)
            {
                // Parented without keeping world position, so the form takes its layout from the
                // container rather than from the prefab's world placement.
                EditLabResultForm form = GameObject.Instantiate(resultPrefab, this.transform, false).GetComponent<EditLabResultForm>();
                // 'as' yields null for any value that is not a LaboratoryResult, and that null is
                // then passed on to SetupForm.
                LaboratoryResult rt = r.Value as LaboratoryResult;
                form.SetupForm(rt, npc, this.canEdit);
                // Moving the button after each new form keeps it below every form. With editing
                // off it is null and no reordering happens.
                if (addNewButton != null)
                {
                    addNewButton.SetAsLastSibling();
                }
            }
        }

        /// <summary>
        /// Builds the results of the panel selected in the dropdown, stores them on the current
        /// patient and redraws the list.
        /// </summary>
        public void AddNew()
        {
            // Null-conditional: with no dropdown assigned, panelName is null and the switch falls
            // through to the default log message.
            string panelName = panelSelect?.options[panelSelect.value].text;
            // Defaults to the female branch values, and stays false when no patient has been set.
            bool male = false;
            if (currentNPC != null)
            {
                string lowerName = currentNPC.name.ToLowerInvariant();
                // The exclusions stop the female words from matching their male substrings.
                // "Female nurse" contains "male" but also "female", and "woman" contains "man", so
                // both stay false, while "Old man" sets true. Matching is by substring, so any
                // name containing "man" without "woman" counts as male.
                if ((lowerName.Contains("male") && !lowerName.Contains("female")) || (lowerName.Contains("man") && !lowerName.Contains("woman")))
                {
                    male = true;
                }
            }

            // Collects the panel's results so they are attached to the patient in a single pass
            // after the switch.
            List<LaboratoryResult> resultsToAdd = new List<LaboratoryResult>();
            switch (panelName)
            {
                // One result left with the default field values CreateInstance gives, to be filled
                // in through its form.
                case "Individual":
                    var res = ScriptableObject.CreateInstance<LaboratoryResult>();
                    resultsToAdd.Add(res);
                    break;
                // Eleven results, each with daysSinceTest 0 and a fixed result. Only the Hb, RCC
                // and Hct ranges differ by sex.
                case "Full blood count":
                    var hb = ScriptableObject.CreateInstance<LaboratoryResult>();
                    hb.daysSinceTest = 0;
                    hb.test = "Hb";
                    hb.unit = "mg/dL";
                    hb.result = 150;
                    // Worked example: Hb 150 lies inside both ranges, 130-175 for male and 115-160
                    // otherwise, so the default reads as normal either way.
                    if (male)
                    {
                        hb.normalRange = "130-175";
                    }
                    else
                    {
                        hb.normalRange = "115-160";
                    }
                    resultsToAdd.Add(hb);
                    var rcc = ScriptableObject.CreateInstance<LaboratoryResult>();
                    rcc.daysSinceTest = 0;
                    rcc.test = "RCC";
                    rcc.unit = "x10^12/L";
                    rcc.result = 5;
                    if (male)
                    {
                        rcc.normalRange = "4.3-6.0";
                    }
                    else
                    {
                        rcc.normalRange = "3.8-5.3";
                    }
                    resultsToAdd.Add(rcc);
                    var hct = ScriptableObject.CreateInstance<LaboratoryResult>();
                    hct.daysSinceTest = 0;
                    hct.test = "Hct";
                    hct.unit = "%";
                    hct.result = 40;
                    if (male)
                    {
                        hct.normalRange = "38-50";
                    }
                    else
                    {
                        hct.normalRange = "32-43";
                    }
                    resultsToAdd.Add(hct);
                    var mcv = ScriptableObject.CreateInstance<LaboratoryResult>();
                    mcv.daysSinceTest = 0;
                    mcv.test = "MCV";
                    mcv.unit = "volume";
                    mcv.result = 88;
                    // From MCV onward in this panel, both branches of each sex check assign the
                    // same range, so those tests do not depend on the name match.
                    if (male)
                    {
                        mcv.normalRange = "78-99";
                    }
                    else
                    {
                        mcv.normalRange = "78-99";
                    }
                    resultsToAdd.Add(mcv);
                    var mch = ScriptableObject.CreateInstance<LaboratoryResult>();
                    mch.daysSinceTest = 0;
                    mch.test = "MCH";
                    mch.unit = "pg";
                    mch.result = 30;
                    if (male)
                    {
                        mch.normalRange = "27.5-33.2";
                    }
                    else
                    {
                        mch.normalRange = "27.5-33.2";
                    }
                    resultsToAdd.Add(mch);
                    var rdw = ScriptableObject.CreateInstance<LaboratoryResult>();
                    rdw.daysSinceTest = 0;
                    rdw.test = "RDW";
                    rdw.unit = "µm";
                    rdw.result = 7;
                    if (male)
                    {
                        rdw.normalRange = "6-8";
                    }
                    else
                    {
                        rdw.normalRange = "6-8";
                    }
                    resultsToAdd.Add(rdw);
                    var wcc = ScriptableObject.CreateInstance<LaboratoryResult>();
                    wcc.daysSinceTest = 0;
                    wcc.test = "WCC";
                    wcc.unit = "x10^9/L";
                    wcc.result = 13;
                    if (male)
                    {
                        wcc.normalRange = "11.0-17.0";
                    }
                    else
                    {
                        wcc.normalRange = "11.0-17.0";
                    }
                    resultsToAdd.Add(wcc);
                    var neut = ScriptableObject.CreateInstance<LaboratoryResult>();
                    neut.daysSinceTest = 0;
                    neut.test = "Neutrophil";
                    neut.unit = "mcL";
                    neut.result = 4;
                    if (male)
                    {
                        neut.normalRange = "1.5-8.0";
                    }
                    else
                    {
                        neut.normalRange = "1.5-8.0";
                    }
                    resultsToAdd.Add(neut);
                    var lymph = ScriptableObject.CreateInstance<LaboratoryResult>();
                    lymph.daysSinceTest = 0;
                    lymph.test = "Lymphocytes";
                    lymph.unit = "mcL";
                    lymph.result = 3;
                    if (male)
                    {
                        lymph.normalRange = "0.8-5.0";
                    }
                    else
                    {
                        lymph.normalRange = "0.8-5.0";
                    }
                    resultsToAdd.Add(lymph);
                    var eos = ScriptableObject.CreateInstance<LaboratoryResult>();
                    eos.daysSinceTest = 0;
                    eos.test = "Eosinophil";
                    eos.unit = "mL";
                    eos.result = 150;
                    if (male)
                    {
                        eos.normalRange = "30-350";
                    }
                    else
                    {
                        eos.normalRange = "30-350";
                    }
                    resultsToAdd.Add(eos);
                    var plate = ScriptableObject.CreateInstance<LaboratoryResult>();
                    plate.daysSinceTest = 0;
                    plate.test = "Platelets";
                    plate.unit = "mL";
                    plate.result = 280;
                    if (male)
                    {
                        plate.normalRange = "160-420";
                    }
                    else
                    {
                        plate.normalRange = "160-420";
                    }
                    resultsToAdd.Add(plate);
                    break;
                // Eight results. Only the Creatinine range and the CrCl result and range differ by
                // sex.
                case "U and Es":
                    var na = ScriptableObject.CreateInstance<LaboratoryResult>();
                    na.daysSinceTest = 0;
                    na.test = "Na";
                    na.unit = "mEq/L";
                    na.result = 140;
                    if (male)
                    {
                        na.normalRange = "135-145";
                    }
                    else
                    {
                        na.normalRange = "135-145";
                    }
                    resultsToAdd.Add(na);
                    var k = ScriptableObject.CreateInstance<LaboratoryResult>();
                    k.daysSinceTest = 0;
                    k.test = "K";
                    k.unit = "mmol/L";
                    k.result = 4.2f;
                    if (male)
                    {
                        k.normalRange = "3.6-5.2";
                    }
                    else
                    {
                        k.normalRange = "3.6-5.2";
                    }
                    resultsToAdd.Add(k);
                    var cl = ScriptableObject.CreateInstance<LaboratoryResult>();
                    cl.daysSinceTest = 0;
                    cl.test = "Chloride";
                    cl.unit = "mEq/L";
                    cl.result = 100;
                    if (male)
                    {
                        cl.normalRange = "96-106";
                    }
                    else
                    {
                        cl.normalRange = "96-106";
                    }
                    resultsToAdd.Add(cl);
                    var co2 = ScriptableObject.CreateInstance<LaboratoryResult>();
                    co2.daysSinceTest = 0;
                    co2.test = "CO2";
                    co2.unit = "mmol/L";
                    co2.result = 26;
                    if (male)
                    {
                        co2.normalRange = "23-29";
                    }
                    else
                    {
                        co2.normalRange = "23-29";
                    }
                    resultsToAdd.Add(co2);
                    var bun = ScriptableObject.CreateInstance<LaboratoryResult>();
                    bun.daysSinceTest = 0;
                    bun.test = "BUN";
                    bun.unit = "mg/dL";
                    bun.result = 14;
                    if (male)
                    {
                        bun.normalRange = "7-20";
                    }
                    else
                    {
                        bun.normalRange = "7-20";
                    }
                    resultsToAdd.Add(bun);
                    var cr = ScriptableObject.CreateInstance<LaboratoryResult>();
                    cr.daysSinceTest = 0;
                    cr.test = "Creatinine";
                    cr.unit = "μmol/L";
                    cr.result = 70;
                    // Worked example: Creatinine 70 falls within 60-110 for male and within 35-74
                    // otherwise.
                    if (male)
                    {
                        cr.normalRange = "60-110";
                    }
                    else
                    {
                        cr.normalRange = "35-74";
                    }
                    resultsToAdd.Add(cr);
                    var crcl = ScriptableObject.CreateInstance<LaboratoryResult>();
                    crcl.daysSinceTest = 0;
                    crcl.test = "CrCl (calc)";
                    crcl.unit = "mL/min";
                    // CrCl is the one test in this panel whose result also changes: 115 within
                    // 107-139 for male, 99 within 87-107 otherwise.
                    if (male)
                    {
                        crcl.result = 115;
                        crcl.normalRange = "107-139";
                    }
                    else
                    {
                        crcl.result = 99;
                        crcl.normalRange = "87-107";
                    }
                    resultsToAdd.Add(crcl);
                    var egfr = ScriptableObject.CreateInstance<LaboratoryResult>();
                    egfr.daysSinceTest = 0;
                    egfr.test = "eGFR";
                    egfr.unit = "mL/min/1.73 m²";
                    egfr.result = 95;
                    if (male)
                    {
                        egfr.normalRange = "60-120";
                    }
                    else
                    {
                        egfr.normalRange = "60-120";
                    }
                    resultsToAdd.Add(egfr);
                    break;
                // Six results. ALT and AST change both result and range by sex, GGT changes only
                // its range, and Alb, ALP and Bili do not change at all.
                case "LFTs":
                    var alb = ScriptableObject.CreateInstance<LaboratoryResult>();
                    alb.daysSinceTest = 0;
                    alb.test = "Alb";
                    alb.unit = "g/dL";
                    alb.result = 4.2f;
                    if (male)
                    {
                        alb.normalRange = "3.4-5.4";
                    }
                    else
                    {
                        alb.normalRange = "3.4-5.4";
                    }
                    resultsToAdd.Add(alb);
                    var alp = ScriptableObject.CreateInstance<LaboratoryResult>();
                    alp.daysSinceTest = 0;
                    alp.test = "ALP";
                    alp.unit = "IU/L";
                    alp.result = 70;
                    if (male)
                    {
                        alp.normalRange = "30-110";
                    }
                    else
                    {
                        alp.normalRange = "30-110";
                    }
                    resultsToAdd.Add(alp);
                    var alt = ScriptableObject.CreateInstance<LaboratoryResult>();
                    alt.daysSinceTest = 0;
                    alt.test = "ALT";
                    alt.unit = "IU/L";
                    // Worked example: ALT 31 lies within 29-33 for male, and 22 within 19-25
                    // otherwise.
                    if (male)
                    {
                        alt.result = 31;
                        alt.normalRange = "29-33";
                    }
                    else
                    {
                        alt.result = 22;
                        alt.normalRange = "19-25";
                    }
                    resultsToAdd.Add(alt);
                    var ast = ScriptableObject.CreateInstance<LaboratoryResult>();
                    ast.daysSinceTest = 0;
                    ast.test = "AST";
                    ast.unit = "units/L";
                    if (male)
                    {
                        ast.result = 31;
                        ast.normalRange = "10-40";
                    }
                    else
                    {
                        ast.result = 22;
                        ast.normalRange = "9-32";
                    }
                    resultsToAdd.Add(ast);
                    var ggt = ScriptableObject.CreateInstance<LaboratoryResult>();
                    ggt.daysSinceTest = 0;
                    ggt.test = "GGT";
                    ggt.unit = "IU/L";
                    // The GGT result is 22 in both branches. Only the upper bound moves, from 50
                    // for male to 35 otherwise.
                    if (male)
                    {
                        ggt.result = 22;
                        ggt.normalRange = "5-50";
                    }
                    else
                    {
                        ggt.result = 22;
                        ggt.normalRange = "5-35";
                    }
                    resultsToAdd.Add(ggt);
                    var bili = ScriptableObject.CreateInstance<LaboratoryResult>();
                    bili.daysSinceTest = 0;
                    bili.test = "Bili";
                    bili.unit = "mg/dL";
                    if (male)
                    {
                        bili.result = 0.5f;
                        bili.normalRange = "0-1.2";
                    }
                    else
                    {
                        bili.result = 0.5f;
                        bili.normalRange = "0-1.2";
                    }
                    resultsToAdd.Add(bili);
                    break;
                // Four results chosen by scenario region instead of sex: mg/dL values for region
                // "us", mmol/L values for any other region.
                case "Lipid profile":
                    var chol = ScriptableObject.CreateInstance<LaboratoryResult>();
                    chol.daysSinceTest = 0;
                    chol.test = "Cholesterol";
                    chol.unit = "mg/dL";
                    // An exact, case-sensitive string comparison on the global scenario's
                    // manifest, so that chain must be set when this panel is added. The mg/dL unit
                    // assigned just above is overwritten in the else branch.
                    if (EvleNor.Globals.scenario.scenarioManifestItem.region == "us")
                    {
                        chol.unit = "mg/dL";
                        chol.result = 150;
                        chol.normalRange = "0-200";
                    }
                    else
                    {
                        // Worked example: outside "us", cholesterol is 2 mmol/L against a 0-5.2
                        // range, in place of 150 mg/dL against 0-200.
                        chol.unit = "mmol/L";
                        chol.result = 2;
                        chol.normalRange = "0-5.2";
                    }
                    resultsToAdd.Add(chol);
                    var ldl = ScriptableObject.CreateInstance<LaboratoryResult>();
                    ldl.daysSinceTest = 0;
                    ldl.test = "LDL";
                    ldl.unit = "mg/dL";
                    if (EvleNor.Globals.scenario.scenarioManifestItem.region == "us")
                    {
                        ldl.unit = "mg/dL";
                        ldl.result = 110;
                        ldl.normalRange = "100-129";
                    }
                    else
                    {
                        ldl.unit = "mmol/L";
                        ldl.result = 3;
                        ldl.normalRange = "2.6-3.3";
                    }
                    resultsToAdd.Add(ldl);
                    var hdl = ScriptableObject.CreateInstance<LaboratoryResult>();
                    hdl.daysSinceTest = 0;
                    hdl.test = "HDL";
                    hdl.unit = "mg/dL";
                    if (EvleNor.Globals.scenario.scenarioManifestItem.region == "us")
                    {
                        hdl.unit = "mg/dL";
                        hdl.result = 65;
                        hdl.normalRange = "60-120";
                    }
                    else
                    {
                        hdl.unit = "mmol/L";
                        hdl.result = 1.6f;
                        hdl.normalRange = "1.5-3.0";
                    }
                    resultsToAdd.Add(hdl);
                    var trig = ScriptableObject.CreateInstance<LaboratoryResult>();
                    trig.daysSinceTest = 0;
                    trig.test = "Triglycerides";
                    trig.unit = "mg/dL";
                    if (EvleNor.Globals.scenario.scenarioManifestItem.region == "us")
                    {
                        trig.unit = "mg/dL";
                        trig.result = 100;
                        trig.normalRange = "0-150";
                    }
                    else
                    {
                        trig.unit = "mmol/L";
                        trig.result = 1.2f;
                        trig.normalRange = "0-1.7";
                    }
                    resultsToAdd.Add(trig);
                    break;
                // Four results. Only the Ferritin and Transferrin sat ranges differ by sex; the
                // result values are the same in both branches.
                case "Iron studies":
                    var ferr = ScriptableObject.CreateInstance<LaboratoryResult>();
                    ferr.daysSinceTest = 0;
                    ferr.test = "Ferritin";
                    ferr.unit = "mcg/L";
                    if (male)
                    {
                        ferr.result = 219;
                        ferr.normalRange = "24-336";
                    }
                    else
                    {
                        ferr.result = 219;
                        ferr.normalRange = "11-307";
                    }
                    resultsToAdd.Add(ferr);
                    var iron = ScriptableObject.CreateInstance<LaboratoryResult>();
                    iron.daysSinceTest = 0;
                    iron.test = "Iron";
                    iron.unit = "mcg/dL";
                    if (male)
                    {
                        iron.result = 15;
                        iron.normalRange = "7-26";
                    }
                    else
                    {
                        iron.result = 15;
                        iron.normalRange = "7-26";
                    }
                    resultsToAdd.Add(iron);
                    var satfe = ScriptableObject.CreateInstance<LaboratoryResult>();
                    satfe.daysSinceTest = 0;
                    satfe.test = "Fe saturation";
                    satfe.unit = "%";
                    if (male)
                    {
                        satfe.result = 30;
                        satfe.normalRange = "15-55";
                    }
                    else
                    {
                        satfe.result = 30;
                        satfe.normalRange = "15-55";
                    }
                    resultsToAdd.Add(satfe);
                    var trans = ScriptableObject.CreateInstance<LaboratoryResult>();
                    trans.daysSinceTest = 0;
                    trans.test = "Transferrin sat";
                    trans.unit = "%";
                    // Worked example: 25% lies within both 0-45 for male and 0-30 otherwise.
                    if (male)
                    {
                        trans.result = 25;
                        trans.normalRange = "0-45";
                    }
                    else
                    {
                        trans.result = 25;
                        trans.normalRange = "0-30";
                    }
                    resultsToAdd.Add(trans);
                    break;
                // An unknown or missing panel name logs a message and leaves resultsToAdd empty.
                // Nothing is stored, but the list is still redrawn when a patient is set.
                default:
                    Debug.Log($"EditLabResultsPopulator::AddPanel:: Selected panel {panelName} is not known.");
                    break;
            }
            // Without a patient from an earlier Populate call, the results created above are not
            // stored anywhere.
            if (currentNPC != null)
            {
                foreach (var r in resultsToAdd)
                {
                    // Each result is keyed by its own hash code, and IDictionary.Add throws if
                    // that key is already present.
                    currentNPC.laboratoryResults.Add(r.GetHashCode(), r);
                }
                // Rebuilds the whole list so the new forms appear, with the add-new button after
                // them.
                this.Populate(currentNPC);
            }
        }
    }
}
