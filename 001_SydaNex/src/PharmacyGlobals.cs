/*
 * Extends the shared globals with pharmacy managers kept in static fields and found on the
 * managers object in Awake. On first authentication it starts a coroutine that waits out license
 * validation and may prompt a free-trial user to buy, then fetches the product manifest, loads
 * drug forms and asks for the drug forms version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using EvleNor;
using EvleNor.Helpers;

namespace SydaNex
{

public class PharmacyGlobals : Globals
{
    /// <summary>
    /// Declared new, so it hides the base field; code reading Globals.productDatabase sees the base
    /// one.
    /// </summary>
    public new static ProductDatabase productDatabase;
    public static ProductDatabaseManager productDatabaseManager;
    public static PharmacyWebserverManager pharmacyWebserverManager;
    public static DrugForms drugForms;
    public static PharmacyImageEffectsManager pharmacyImageEffectsManager;

    void Awake()
    {
        base.Awake();

        // Static values outlive this instance, so an already found database is kept; a missing
        // component is only logged.
        if(productDatabase == null)
        productDatabase = managersGameObject.GetComponentInChildren<ProductDatabase>();
        if (productDatabase == null)
        {
            Debug.LogError("SceneGlobals::Start::Couldn't find ProductDatabase as a child of the Managers game object.");
        }
        productDatabaseManager = managersGameObject.GetComponent<ProductDatabaseManager>();
        if (productDatabaseManager == null)
        {
            Debug.LogError("SceneGlobals::Start::Couldn't find product database manager on the managers gameobject.");
        }
        drugForms = managersGameObject.GetComponent<DrugForms>();
        if(drugForms == null)
        {
            Debug.LogError("PharmacyGlobals::Start::Couldn't find DrugForms manager on managers gameobject.");
        }
        if(pharmacyImageEffectsManager == null)
        {
            pharmacyImageEffectsManager = managersGameObject.GetComponent<PharmacyImageEffectsManager>();
        }
        if(pharmacyImageEffectsManager == null)
        {
            Debug.LogError("PharmacyGlobals::Awake::Could not load pharmacy image effects manager!");
        }
        // Null when the base webserver manager is not a PharmacyWebserverManager.
        pharmacyWebserverManager = webserverManager as PharmacyWebserverManager;
    }

    public override void OnInitialAuthenticate(string username, string email, string sessionId, string playerId, bool confirmedEmail, IEnumerable<Preference> preferences, bool isFreeTrial)
    {
        base.OnInitialAuthenticate(username, email, sessionId, playerId, confirmedEmail, preferences, isFreeTrial);
        StartCoroutine(CheckForLicenseValidationThenRunStartupSequence(isFreeTrial));
        productDatabaseManager.FetchManifest();
        drugForms.LoadFromXml();
        pharmacyWebserverManager.GetDrugFormsVersion();
    }

    protected IEnumerator CheckForLicenseValidationThenRunStartupSequence(bool isFreeTrial)
    {
        // After a 0.6 s pause, license status is polled every 0.2 s until none is pending.
        yield return new WaitForSeconds(0.6f); //Wait for the IAP service to start
        while (IAPManager.licenseValidationPending)
        {
            yield return new WaitForSeconds(0.2f);
        }
        // Only an unlicensed free-trial user whose stored count parses to 3 or more sees the buy
        // menu: "3" opens it, "2" or a non-number does not.
        if (IAPManager.licenseValidated == false && isFreeTrial == true)
        {
            if (sessionManager.HasPreference("scenariosCompleted"))
            {
                var scenariosCompleted = 0;

                if (Int32.TryParse(sessionManager.GetPreference("scenariosCompleted"), out scenariosCompleted) && scenariosCompleted >= 3)
                {
                    MenuGameObject.GetComponent<PleaseBuyMenu>().open(true);
                }
            }
        }
        yield return null;
    }
}

}
