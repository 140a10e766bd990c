/*
 * Fetches the products/forms endpoint and, on HTTP 200, keeps the raw body bytes as the payload
 * for the caller to read. A 412 only sets a translated error message and logs the failure, without
 * opening any menu. Other statuses go to the base default handler.
 */
using EvleNor;
using UnityEngine.Networking;
using I2.Loc;
using UnityEngine;

namespace SydaNex
{
	// Get the JSON that has the categories and dosage form items
	public class GetDrugFormsRequest : SimWebRequest 
	{
		public GetDrugFormsRequest(string url) : base(url, "products/forms", true) {}
		
		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{			
			base.CompleteRequest(unityWebRequest);
			
			long httpStatus = this.status;
			
			switch (httpStatus) 
			{
			case 200:
				Debug.Log("Drug Forms Received");
				
				this.payload = unityWebRequest.downloadHandler.data;
				break;
			case 412:
				Debug.Log("Simulation not recognised");
				responseMessage = LocalizationManager.GetTranslation("Menus/Login/Unknown Simulation");
				
				// Log failed attempt
				Globals.sessionManager.LogAction("get manifest failure","unknown simulation!");
				break;
				
			default:
				base.DefaultHandler(unityWebRequest);
				break;
			}
		}
	}
}
