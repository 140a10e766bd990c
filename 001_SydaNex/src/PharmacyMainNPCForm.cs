/*
 * Extends the NPC form so a class type that needs a HospitalPatientNPC or PharmacyPatientNPC gets
 * that component. A swap clones the old component onto the same GameObject, unloads and destroys
 * the old one, and reopens the editor on its Actors tab so the form is rebuilt on the new
 * component. Hospital patients also get a bed dropdown bound to bedAssigned.
 */
using System;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;


namespace SydaNex
{

public class PharmacyMainNPCForm : MainNPCForm
{
    public Dropdown npcBedAssigned;

    protected override void SetNpcClass(Conversationalist npc, int i)
    {
        if(npcBedAssignedGO == null || npcBedAssigned == null)
        {
            Debug.LogError("PharmacyMainNPCForm::SetNPCClass::Bed assignment fields not set!");
        }

        // Read before the base call changes the class, so reselecting the same type swaps nothing.
        var lastType = npc.classType;

        base.SetNpcClass(npc, i);

        npcBedAssignedGO.SetActive(false);

        npcExamineGO.SetActive(true);

        if (lastType != npc.classType && npc.classType == "hospital-patient")
        {
            npc.gameObject.AddComponent<HospitalPatientNPC>().CloneFrom(npc);
            npcBedAssigned.enabled = true;
            npcBedAssignedGO.SetActive(true);
            npcExamineGO.SetActive(false);
            npc.Unload();
            UnityEngine.Object.Destroy(npc);
            RedrawUI();
        } else if (lastType != npc.classType)
        {
            // A change to any other class keeps the current component.
            if (npc.classType == "telephone-prescriber" || npc.classType == "pharmacy-patient")
            {
                npc.gameObject.AddComponent<PharmacyPatientNPC>().CloneFrom(npc);
                npc.Unload();
                UnityEngine.Object.Destroy(npc);
                RedrawUI();
            }
        }
    }

    private void RedrawUI()
    {
        var menu = Globals.MenuGameObject.GetComponent<EditScenarioMenu>();
        menu.close(true, false);
        menu.SetSelectedTab("Actors");
        // The reopen waits 0.2 s and runs as a coroutine on the scenario manager, not on this
        // form.
        Globals.scenarioManager.StartCoroutine(DelayedActions.Bool(0.2f, menu.open, false));
    }

    public override void SetupForm(Conversationalist npc)
    {
        HospitalPatientNPC hp = npc as HospitalPatientNPC;
        PharmacyPatientNPC pc = npc as PharmacyPatientNPC;
        // A component of the wrong type is converted first; the recursive call then takes the
        // normal path below on the new component.
        if(npc.classType == "hospital-patient" && hp == null)
        {
            hp = npc.gameObject.AddComponent<HospitalPatientNPC>();
            hp.CloneFrom(npc);
            npc.Unload();
            UnityEngine.Object.Destroy(npc);
            SetupForm(hp);
            // The editor is redrawn, as after a change of class, so its buttons act on the new component.
            RedrawUI();
            return;
        }
        else if(npc.classType == "pharmacy-patient" && pc == null)
        {
            pc = npc.gameObject.AddComponent<PharmacyPatientNPC>();
            pc.CloneFrom(npc);
            npc.Unload();
            UnityEngine.Object.Destroy(npc);
            SetupForm(pc);
            // The editor is redrawn, as after a change of class, so its buttons act on the new component.
            RedrawUI();
            return;
        }

        base.SetupForm(npc);

        if(npc.classType == "hospital-patient")
        {
            npcBedAssigned.enabled = true;
            npcBedAssignedGO.SetActive(true);
            npcExamineGO.SetActive(false);
        }

        if(hp != null)
        {
            // An earlier patient's listener goes first, so setting the value below cannot write to it.
            npcBedAssigned.onValueChanged.RemoveAllListeners();
            npcBedAssigned.ClearOptions();
            // Option 0 is "none", then one option per hospital bed in the scene.
            npcBedAssigned.options.Add(new Dropdown.OptionData("none"));
            foreach (var b in UnityEngine.Object.FindObjectsOfType<InteractiveHospitalBed>())
            {
                npcBedAssigned.options.Add(new Dropdown.OptionData(b.objectName));
            }

            // FindIndex gives -1 when bedAssigned matches no option; a stored "none" selects index
            // 0.
            npcBedAssigned.value = npcBedAssigned.options.FindIndex(x => x.text == hp.bedAssigned);
            npcBedAssigned.RefreshShownValue();
            npcBedAssigned.onValueChanged.AddListener(i =>
            {
                // Stores the option text, so picking the first option writes "none".
                hp.bedAssigned = npcBedAssigned.options[i].text;
            });
        }
    }
}

}
