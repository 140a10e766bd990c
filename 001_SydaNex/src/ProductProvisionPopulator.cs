/*
 * Lists a PharmacyPatientNPC's product provision rules, one ProductProvisionForm each, in the
 * rules' stored order above the submit button.
 */
using System.Collections;
using UnityEngine;

using EvleNor;

namespace SydaNex
{
public class ProductProvisionPopulator : MenuPopulator
{
    public GameObject productProvisionFormPrefab;

    private PharmacyPatientNPC conversationalist;
    private ProductProvision preselected = null;

    public void Populate(Conversationalist c)
    {
        conversationalist = c as PharmacyPatientNPC;
        ClearTransform(null, 1);
        var submitBtnTransform = transform.GetChild(transform.childCount - 1);
        // Any other NPC type gets only an error asking to save and reload, and no forms.
        if(conversationalist == null)
        {
            Menu.DisplayErrorMessage(I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Save and reload"), "ErrorMessage/Error", true);
        } 
        else
        {
            foreach(DictionaryEntry kvp in conversationalist.productProvisionRules)
            {
                var pp = kvp.Value as ProductProvision;
                var gameObject = GameObject.Instantiate(productProvisionFormPrefab, transform, false);
                gameObject.GetComponent<ProductProvisionForm>().SetupForm(pp, conversationalist);
                if(preselected == pp)
                {
                    gameObject.GetComponentInChildren<Accordion>().isOpen = true;
                    preselected = null;
                }
            }
        }
        submitBtnTransform.SetAsLastSibling();
    }

    public void AddNewProductProvision()
    {
        if(conversationalist != null)
        {
            var pp = ScriptableObject.CreateInstance<ProductProvision>();
            pp.id = "undefined";
            pp.provisionScore = ScriptableObject.CreateInstance<Score>();
            pp.dependency = new Expression();
            pp.dependency.CreateExpression("");
            // The new rule has id "undefined", so its form shows the new-rule heading, and it is
            // keyed by its hash code, the key the form's delete uses.
            conversationalist.productProvisionRules.Add(pp.GetHashCode(), pp);
            Populate(conversationalist);
            // Set after Populate has already run, so the new rule's accordion is opened by the
            // next Populate, which then clears preselected.
            preselected = pp;
        }
    }
}

}
