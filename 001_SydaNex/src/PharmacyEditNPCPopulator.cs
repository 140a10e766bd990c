/*
 * Fills the NPC editor panel for one conversationalist: it adds the main NPC form and destination
 * form, wires each edit button to open its submenu on that NPC, and shows only the buttons that
 * fit the NPC's class type. The handlers capture c, so the panel is repopulated for each NPC
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;

using EvleNor;

namespace SydaNex
{

public class PharmacyEditNPCPopulator : EvleNor.EditNPCPopulator
{
	public Button editDispensingHistoryButton;
    public Button editPrescriptionsButton;
    public Button editProductProvisionButton;
    public Button editStartingVitalsButton;
    public Button editPatientChartButton;


	public override void Populate(Conversationalist c, NPCsDropdown npcsDropdown)
    {
		conversationalist = c;
        ClearTransform();
        // Taken while it is still the last child and moved back to the end at the close, so the
        // two new forms sit above it.
        var submitBtnTransform = transform.GetChild(transform.childCount - 1);

        GameObject npcForm = GameObject.Instantiate(editNPCPrefab, transform, false);
        GameObject destinationForm = GameObject.Instantiate(editDestinationPrefab, transform, false);

        var mainNPCForm = npcForm.GetComponent<MainNPCForm>();
        if (mainNPCForm != null)
        {
            mainNPCForm.npcDropdown = npcsDropdown;
            mainNPCForm.SetupForm(c);
        }
        else
        {
            Debug.LogError("EditNPCPopulator::Populate::No MainNPCForm found on editNPCPrefab.");
        }
        var destForm = destinationForm.GetComponent<DestinationForm>();
        if (destForm != null)
        {
            destForm.SetupForm(c);
        }
        else
        {
            Debug.LogError("EditNPCPopulator::Populate::No DestinationForm found on editDestinationPrefab.");
        }

        // Each Populate rewires the same buttons, so old listeners go first; otherwise one click
        // would also act on the NPC shown earlier.
        editDialogOptionsButton.onClick.RemoveAllListeners();
        editDialogOptionsButton.onClick.AddListener(() =>
        {
            var menu = Globals.MenuGameObject.GetComponent<DialogOptionsMenu>();
            menu.npc = c;
            Menu.currentlyOpen.openSubMenu(menu);
        });
        generateDialogResponseButton.onClick.RemoveAllListeners();
        generateDialogResponseButton.onClick.AddListener(() =>

          {
              // One progress task spans the loop, which calls GenerateAudio on each speech line
              // whose npcid equals this NPC's ID; the task is completed when the loop ends.
              LoadTask t = ProgressBarHUD.AddTask("Download voice lines", "");
              foreach (SpeechLine s in SpeechLine.allSpeechLines)
              {
                    if (s.speech.npcid == c.npcID)
                    {
                        s.GenerateAudio();
                    }
              }
              ProgressBarHUD.CompleteTask(t);
        });

        editDispensingHistoryButton.onClick.RemoveAllListeners();
        editDispensingHistoryButton.onClick.AddListener(() =>
        {
            var menu = Globals.MenuGameObject.GetComponent<EditDispensingHistoryMenu>();
            menu.npc = c;
            Menu.currentlyOpen.openSubMenu(menu);
        });

        editProductProvisionButton.onClick.RemoveAllListeners();
        editProductProvisionButton.onClick.AddListener(() =>
        {
            var menu = Globals.MenuGameObject.GetComponent<EditProductProvisionMenu>();
            menu.npc = c;
            Menu.currentlyOpen.openSubMenu(menu);
        });

        editPrescriptionsButton.onClick.RemoveAllListeners();
        editPrescriptionsButton.onClick.AddListener(() =>
        {
            var menu = Globals.MenuGameObject.GetComponent<EditPrescriptionsMenu>();
            // The cast gives null when c is not a PharmacyPatientNPC, and the menu then gets a
            // null NPC.
            menu.npc = c as PharmacyPatientNPC;
            Menu.currentlyOpen.openSubMenu(menu);
        });

        editStartingVitalsButton.onClick.RemoveAllListeners();
        editStartingVitalsButton.onClick.AddListener(() =>
        {
            var menu = Globals.MenuGameObject.GetComponent<EditStartingVitalsMenu>();
            menu.npc = c;
            Menu.currentlyOpen.openSubMenu(menu);
        });

        editPatientChartButton.onClick.RemoveAllListeners();
        editPatientChartButton.onClick.AddListener(() =>
        {
            var menu = Globals.MenuGameObject.GetComponent<EditPatientChartMenu>();
            // Likewise null unless c is a HospitalPatientNPC.
            menu.npc = c as HospitalPatientNPC;
            Menu.currentlyOpen.openSubMenu(menu);
        });

        submitBtnTransform.SetAsLastSibling();

        generateDialogResponseButton.gameObject.SetActive(true);

        // Shown first, then hidden below for any class type other than hospital-patient.
        editPatientChartButton.gameObject.SetActive(true);

        if (c.classType != "hospital-patient")
        {
            editPatientChartButton.gameObject.SetActive(false);
        }

        //Activate the stuff that's only suitable to the pharmacy-patient class type.
        if (c.classType != "pharmacy-patient" && c.classType != "hospital-patient")
        {
            // Pharmacy-patient and hospital-patient get these four buttons; every other class
            // loses them.
            editDispensingHistoryButton.gameObject.SetActive(false);
            editPrescriptionsButton.gameObject.SetActive(false);
            editProductProvisionButton.gameObject.SetActive(false);
            editStartingVitalsButton.gameObject.SetActive(false);

        }
        else
        {
            editDispensingHistoryButton.gameObject.SetActive(true);
            editPrescriptionsButton.gameObject.SetActive(true);
            editProductProvisionButton.gameObject.SetActive(true);
            editStartingVitalsButton.gameObject.SetActive(true);
        }

        // Applied last so it overrides the hiding above: a telephone-prescriber ends up with the
        // prescriptions button alone of the four, and no patient chart button, while a
        // hospital-patient shows all five.
        if(c.classType == "telephone-prescriber")
        {
            editPrescriptionsButton.gameObject.SetActive(true);
        }
    }
}

}
