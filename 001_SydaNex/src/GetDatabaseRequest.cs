/*
 * Downloads one region's product database from products/database/<region> and keeps the raw body
 * bytes as the payload on HTTP 200. On 412 it reopens the main menu, shows a translated error and
 * logs a login failure. Every other status goes to the base default handler.
 */
using UnityEngine;
using EvleNor;
using UnityEngine.Networking;
using I2.Loc;

namespace SydaNex
{
	public class GetDatabaseRequest : SimWebRequest 
	{
		public GetDatabaseRequest(string url, string region) : base(url, "products/database/" + region, true) {}
		
		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			base.CompleteRequest(unityWebRequest);
			
			long httpStatus = this.status;
			
			switch (httpStatus) 
			{
			case 200:
				Debug.Log("Database Received");
				
				this.payload = unityWebRequest.downloadHandler.data;
				break;
				
			case 412:
				Debug.Log("Simulation not recognised");
				responseMessage = LocalizationManager.GetTranslation("Unknown simulation");
				Menu.mainMenu.open(true);
				Menu.DisplayErrorMessage(responseMessage, "Error");
				Globals.sessionManager.LogAction("login failure", "unknown simulation!");	
				break;
				
			default:
				base.DefaultHandler(unityWebRequest);
				break;
			}
		}
	}
}
