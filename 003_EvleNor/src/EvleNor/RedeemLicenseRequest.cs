/*
 * Sends a license key to redeem_license_key and exposes the outcome through redeemLicenseSuccess
 * and redeemLicenseMessage, leaving any reaction to the caller.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class RedeemLicenseRequest : SimWebRequest
	{
		[Serializable]
		private class RedeemLicenseRequestResponse
		{
			public string message;
			public string test;
		}

		public string redeemLicenseMessage;
		public bool redeemLicenseSuccess;


		private RedeemLicenseRequest(string url, WWWForm formData) : base(url, "redeem_license_key", true, formData)
		{
		}

		public static RedeemLicenseRequest Create(string url, string key)
		{
			var formData = new WWWForm();
			formData.AddField("key", key);

			return new RedeemLicenseRequest(url, formData);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);

			var content = unityWebRequest.downloadHandler.text;
			var response = JsonUtility.FromJson<RedeemLicenseRequestResponse>(content);
			// Reset on every response so an earlier result never carries over. A reply with no
			// message keeps these defaults and logs the failure.
			redeemLicenseSuccess = false;
			redeemLicenseMessage = "Could not redeem license";
			if (response != null && response.message != null)
			{
				redeemLicenseMessage = response.message;
				// Success needs both a message and SC.OK. For example, a non-OK reply that carries
				// a message shows that message, but success stays false.
				redeemLicenseSuccess = (status == SC.OK);
			}
			else
			{
				Globals.sessionManager.LogAction("redeem license failure", "Invalid response");
			}

		}
	}
}
