/*
 * Fetches the products/manifest endpoint and keeps the raw body bytes as the payload on HTTP 200.
 * On 412 it sets a translated error and logs the failure. On 500 it asks the product database
 * manager to fetch again until the shared counter reaches 2, then uses the default handler.
 */
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;
using EvleNor;

// Find the latest version number of the product database.
namespace SydaNex
{
	public class GetDatabaseManifestRequest : SimWebRequest 
	{
		/// <summary>
		/// Shared by every instance and rises after each handled response, whatever its status.
		/// Nothing here resets it, so a third 500 in a row goes to DefaultHandler.
		/// </summary>
		public static int downloadAttempts = 0;
		
		public GetDatabaseManifestRequest(string url) : base(url, "products/manifest", true) {}
		
		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			base.CompleteRequest(unityWebRequest, false);
			
			byte[] b = unityWebRequest.downloadHandler.data;
			long httpStatus = this.status;
			
			switch (httpStatus) 
			{
			case 200:
				Debug.Log("Product Database Manifest Received");
				this.payload = b;
				break;
			case 412:
				Debug.Log("Simulation not recognised");
				responseMessage = LocalizationManager.GetTranslation("Unknown simulation");
				
				// Log fail
				Globals.sessionManager.LogAction("get manifest failure", "unknown simulation!");					
				break;
				
			case 500:
				if(downloadAttempts < 2)
				{
					PharmacyGlobals.productDatabaseManager.FetchManifest();
				}
				else
				{
					base.DefaultHandler(unityWebRequest);
				}
				break;
				
			default:
				base.DefaultHandler(unityWebRequest);
				break;
			}
			downloadAttempts++;
		}
	}
}
