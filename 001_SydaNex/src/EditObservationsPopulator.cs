/*
 * Rebuilds the list of observation rows for one NPC. Populate clears the container and
 * instantiates a prefab, with its EditObservationForm, for each charted observation. AddNew
 * creates a blank observation, stores it under its hash code and rebuilds.
 */
using EvleNor;
using UnityEngine;
using UnityEngine.UI;

namespace SydaNex
{
    public class EditObservationsPopulator : MenuPopulator
    {
        public bool canEdit = true;
        public int saveAmount = 1;
        public GameObject prefab;
        protected HospitalPatientNPC currentNPC;

        public void Populate(HospitalPatientNPC npc)
        {
            currentNPC = npc;
            // In edit mode, the container's first child is captured before clearing and moved back
            // to the top after each row is added, keeping it above every row.
            Transform firstEntry = null;
            if (canEdit)
                firstEntry = transform.GetChild(0);

            ClearTransformFrontloaded(null, saveAmount);
            for (int i = 0; i < npc.chartedObservations.Count; i++)
            {
                ChartedObservation obs = npc.chartedObservations[i] as ChartedObservation;
                GameObject note = Instantiate(prefab, transform);

                EditObservationForm form = note.GetComponent<EditObservationForm>();
                form.SetupForm(obs, npc, canEdit);

                if (firstEntry != null) firstEntry.SetAsFirstSibling();
            }

        }

        public void AddNew()
        {
            // If no NPC has been populated yet, the new instance is initialised but stored
            // nowhere.
            ChartedObservation newObs = ScriptableObject.CreateInstance<ChartedObservation>();
            newObs.Init();

            if (currentNPC != null)
            {
                currentNPC.chartedObservations.Add(newObs.GetHashCode(), newObs);
                Populate(currentNPC);
            }
        }

    }
}
