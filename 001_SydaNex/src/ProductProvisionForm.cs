/*
 * Edits one ProductProvision rule of a PharmacyPatientNPC: it shows the chosen product or ATC
 * code, dependency, score and rationale, and writes edits straight back into the rule. Choosing a
 * product or ATC code in the search form calls back into SetSelectedProduct or SetSelectedATCCode,
 * which change the rule's code and rerun SetupForm. Add buttons create new directions or dose
 * administration entries and repopulate their sub-lists, and MoveTo reorders the rule within the
 * NPC's rules to follow a drag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using EvleNor;

namespace SydaNex
{

public class ProductProvisionForm : MonoBehaviour, IProductDatabasePopulator, IDraggableFormItem
{
    public Button deleteButton;
    public Text headingId;
    public InputField dependency;
    public InputField scoreInput;
    public InputField rationaleInput;
    public Button addDirectionsButton;
    public Button addDoseAdminButton;
    public DirectionsPopulator directionsPopulator;
    public EditDoseAdministrationPopulator doseAdministrationPopulator;
    public Button moveUpButton;
    public Button moveDownButton;
    public ProductSearchForm productSearchForm;

    protected ProductProvision current;
    protected PharmacyPatientNPC currentNPC;
    protected TakeableProduct selectedProduct;

    public void SetupForm(ProductProvision pp, PharmacyPatientNPC npc)
    {
        current = pp;
        currentNPC = npc;
        productSearchForm.SetupForm(this);
        selectedProduct = null;
        // A UUID code is resolved only if the product database holds it; otherwise no product is
        // selected and the sub-lists are populated with null.
        if (pp.codeType == ProductProvision.CODE_TYPE.UUID && PharmacyGlobals.productDatabase.AllProducts.ContainsKey(pp.id))
        {
            selectedProduct = PharmacyGlobals.productDatabase.AllProducts[pp.id];
            productSearchForm.SetSelectedProduct(selectedProduct);
        }

        if(pp.codeType == ProductProvision.CODE_TYPE.ATC && ATCCode.IsATCCode(pp.id))
        {
            productSearchForm.SetSelectedATCCode(new System.Collections.Generic.KeyValuePair<string, string>(pp.id, ATCCode.GetDefinition(pp.id)));
        }


        deleteButton.onClick.AddListener(() =>
        {
            // Removed by the rule's hash code, the key it is stored under in
            // productProvisionRules.
            npc.productProvisionRules.Remove(pp.GetHashCode());
            Destroy(gameObject);
        });
        SetHeading(pp);
        dependency.text = pp.dependency.original;
        dependency.onEndEdit.AddListener(s =>
        {
            pp.dependency.CreateExpression(s);
        });
        scoreInput.text = pp.provisionScore.score.ToString();
        scoreInput.onEndEdit.AddListener(s =>
        {
            // A lone "-" or empty text is ignored and leaves the score unchanged; "12" sets 12,
            // while text Int32.Parse rejects clears the field without changing the score.
            if (s != "-" && s != "")
            {
                try
                {
                    var score = Int32.Parse(s);
                    pp.provisionScore.score = score;
                }
                catch (Exception)
                {
                    scoreInput.text = "";
                }
            }
        });
        rationaleInput.text = pp.provisionScore.rationale;
        rationaleInput.onEndEdit.AddListener(s =>
        {
            pp.provisionScore.rationale = s;
        });

        addDirectionsButton.onClick.RemoveAllListeners();
        addDirectionsButton.onClick.AddListener(() =>
        {
            var score = ScriptableObject.CreateInstance<Score>();
            var directions = ScriptableObject.CreateInstance<InstructionsLabel>();
            // Each new directions entry is keyed by a freshly created label, paired with a new
            // Score.
            pp.instructions.Add(directions, score);
            directionsPopulator.Populate(pp, selectedProduct);
        });

        addDoseAdminButton.onClick.RemoveAllListeners();
        addDoseAdminButton.onClick.AddListener(() =>
        {
            var doseAdmin = ScriptableObject.CreateInstance<DoseAdministration>();
            doseAdmin.score = ScriptableObject.CreateInstance<Score>();
            // Keyed by the new object's instance ID.
            pp.doseAdministration.Add(doseAdmin.GetInstanceID(), doseAdmin);
            doseAdministrationPopulator.Populate(pp, selectedProduct);
        });

        directionsPopulator.Populate(pp, selectedProduct);
        doseAdministrationPopulator.Populate(pp, selectedProduct);
    }

    public void SetSelectedATCCode(System.Collections.Generic.KeyValuePair<string, string> kvp)
    {
        // Only a change of code updates the rule and reruns SetupForm, which refreshes the search
        // form's selection and the sub-lists for the new code.
        if(current.id != kvp.Key)
        {
            current.codeType = ProductProvision.CODE_TYPE.ATC;
            current.id = kvp.Key;
            SetHeading(current);
            SetupForm(current, currentNPC);
        }
    }

    public void SetSelectedProduct(TakeableProduct tp)
    {
        if(current.id != tp.id) 
        {
            current.codeType = ProductProvision.CODE_TYPE.UUID;
            current.id = tp.id;
            SetHeading(current);
            SetupForm(current, currentNPC);
        }
    }

    public void SetSelectedGeneric(string s)
    {
    }

    protected void SetHeading(ProductProvision pp)
    {
        var productName = "";
        // "undefined" marks a new rule with no code yet; a UUID missing from the database is
        // headed as ERROR.
        if (pp.id != "undefined")
        {
            if(pp.codeType == ProductProvision.CODE_TYPE.UUID)
            {
                if (PharmacyGlobals.productDatabase.AllProducts.ContainsKey(pp.id))
                {
                    productName = PharmacyGlobals.productDatabase.AllProducts[pp.id].productName;
                }
                else
                {
                    productName = "ERROR";
                }
            }
            if (pp.codeType == ProductProvision.CODE_TYPE.ATC)
            {
                productName = ATCCode.GetDefinition(pp.id);
            }
            headingId.text = $"Product: [{pp.id} - {productName}] Dependencies: [{pp.dependency.original}] Score: [{pp.provisionScore.score}]";
        }
        else
        {
            headingId.text = "New product provision rule...";
        }
    }

    public void MoveTo(IDraggableFormItem f)
    {
        var i = -1;
        var j = -1;
        var other = f as ProductProvisionForm;
        // Both indices are found by reference in one pass; for rules [A, B, C] with A dropped on
        // C, i is 0 and j is 2, so A is removed and reinserted at index 2, giving [B, C, A], and
        // its form moves to sibling index 2.
        for (var k = 0; k < currentNPC.productProvisionRules.Count; k++)
        {
            if (currentNPC.productProvisionRules[k] == current)
            {
                i = k;
            }
            if (currentNPC.productProvisionRules[k] == other.current)
            {
                j = k;
            }
        }
        if (j > -1)
        {
            currentNPC.productProvisionRules.RemoveAt(i);
            // The rule goes back in keyed by the same hash code it was added with.
            currentNPC.productProvisionRules.Insert(j, current.GetHashCode(), current);
            transform.SetSiblingIndex(j);
        }
    }
}

}
