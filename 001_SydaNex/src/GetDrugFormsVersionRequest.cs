/*
 * Asks products/forms_version for the server's drug forms version and starts a forms download when
 * that version is newer than the local one. The 200 body is parsed as JSON into
 * SuccessfulResponse. A 412 sets a translated error and logs the failure, and other statuses go to
 * the default handler.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;
using EvleNor;

namespace SydaNex
{
	public class GetDrugFormsVersionRequest : SimWebRequest 
	{
		[Serializable]
		protected class SuccessfulResponse
		{
			public string version;
		}
		
		public GetDrugFormsVersionRequest(string url) : base(url, "products/forms_version", true) {}
		
		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{	
			base.CompleteRequest(unityWebRequest);
			
			switch (status) 
			{
			case 200:
				Debug.Log("Drug Forms Version Received");
				
				SuccessfulResponse forms;
				forms = JsonUtility.FromJson<SuccessfulResponse>(unityWebRequest.downloadHandler.text);
				Debug.Log ("version "+forms.version);
				int myint = 0;
				// A version that does not parse as an integer, including a missing one, leaves
				// webserverVersion unchanged and starts nothing. For example, "7" against a local
				// version of 5 calls Download.
				if (int.TryParse(forms.version, out myint) )
				{
					DrugForms.webserverVersion = myint; 
					if (DrugForms.webserverVersion > DrugForms.version)
	    			{
						PharmacyGlobals.drugForms.Download ();
					}
				}
				break;
			case 412:
				Debug.Log("Simulation not recognised");
				responseMessage = LocalizationManager.GetTranslation("Menus/Login/Unknown Simulation");
							
				// Log failed attempt
				Globals.sessionManager.LogAction("get drug forms version failure", "unknown simulation!");
				break;
				
			default:
				base.DefaultHandler(unityWebRequest);
				break;
			}
		}
	}
}
