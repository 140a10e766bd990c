/*
 * Sends a store purchase receipt for a simulation to license_redemption. When the receipt is
 * accepted, it ends the free trial, hides the buy and edit-scenario buttons, confirms the pending
 * store purchase and reloads the scenario manifest. The product waits in a static field between
 * Create and HandleResponse, so the latest Create decides which purchase is confirmed. Rejected
 * receipts show the server's message after a localized prefix.
 */
using System;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

namespace EvleNor
{
	public class LicenseRedemptionRequest : SimWebRequest
	{
		[Serializable]
		public class SuccessfulResponse
		{
			public string message = "";
		}

		private LicenseRedemptionRequest(string url, WWWForm formData) : base(url, "license_redemption", false, formData)
		{
			
		}
		/// <summary>
		/// Set by each Create and read when the response is handled.
		/// </summary>
		private static Product pendingProduct;

		public static LicenseRedemptionRequest Create(string url, int simulationId, Product e)
		{
			var formData = new WWWForm();
			formData.AddField("simulationID", simulationId.ToString("G"));
			// The receipt is added whether or not hasReceipt is true; only the log line below
			// depends on it.
			formData.AddField("receipt", e.receipt);
			if (e.hasReceipt)
			{
				Debug.Log("LicenseRedemptionRequest::Create::" + e.receipt);
			}

			pendingProduct = e;

			return new LicenseRedemptionRequest(url, formData);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			// Parsed before the switch so the rejection branches can append the server's message.
			var response = JsonUtility.FromJson<SuccessfulResponse>(unityWebRequest.downloadHandler.text);
			
			switch (status)
			{
				case SC.OK:
					Globals.sessionManager.isFreeTrial = false;
					BuyButtonActivator.instance?.gameObject.SetActive(false);
					EditScenarioButtonActivator.instance?.gameObject.SetActive(false);

					// Exact text match. This reply leaves the switch after the trial and button
					// changes. It skips the success message, purchase confirmation and manifest
					// refresh.
					if (response.message == "License already applied.")
					{
						Debug.Log("LicenseRedemptionRequest::HandleResponse::Store license was already redeemed by this user, no need to do anything.");
						break;
					}
					Menu.closeAllMenus();
					Menu.DisplayErrorMessage(SafeLocalize.Localize("Menus/License redeemed message"), SafeLocalize.Localize("Menus/Success"), false);
					Globals.MenuGameObject.GetComponent<ErrorMenu>().lastMenu = (Menu) Globals.MenuGameObject.GetComponent<LoadScenarioMenu>();
					IAPManager.instance.controller.ConfirmPendingPurchase(pendingProduct);
					IAPManager.licenseValidated = true;
					Globals.scenarioManager.GetManifest(true);
					// Cleared last, after the purchase is confirmed and the manifest request is
					// made.
					IAPManager.licenseValidationPending = false;
					break;
				case SC.BAD_REQUEST:
					Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorResponse/Receipt not validated") + "\n" + response.message, "Error");
					break;
				case SC.FORBIDDEN:
					Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorResponse/Receipt not validated") + "\n" + response.message, "Error");
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}
		}
	}
}
