/*
 * Rebuilds a patient's dispensing history list. Earlier children are cleared, a heading row is
 * placed first, and then one row is added per history item in list order, with each row's named
 * text children filled from that item.
 */
using UnityEngine;
using UnityEngine.UI;
using EvleNor;
using SydaNex.Helpers;

namespace SydaNex {
    public class DispensingHistoryPopulator : MenuPopulator
    {
        public GameObject headingPrefab;
        public GameObject dispensingHistoryItemPrefab;

        public void PopulateDispensingHistory(PharmacyPatientNPC patient) {
            ClearTransform();
            Instantiate(headingPrefab, transform, false);
            foreach(DispensingHistoryItem dhi in patient.dispensingHistory)
            {
                GameObject go = Instantiate(dispensingHistoryItemPrefab, transform, false);
                // Naming each row after its drug makes the rows easy to tell apart in the
                // hierarchy.
                go.name = "DspHst " + dhi.drugName;
                SetChildText(go, "Date", dhi.date);
                SetChildText(go, "Product", dhi.drugName);
                SetChildText(go, "Instructions", dhi.instructions);
                SetChildText(go, "Quantity", dhi.quantity.ToString());
                // Shows the repeat and dispensed counts together, e.g. 5 repeats and 2 dispensed
                // gives "5/2".
                SetChildText(go, "RptDsp", dhi.repeats.ToString() + "/" + dhi.dispensed.ToString());
                SetChildText(go, "By", dhi.pharmacist);
            }
        }
    }
}
