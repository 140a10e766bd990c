/*
 * Asks the manifest endpoint for the scenarios of a simulation id and deserializes the XML reply
 * into an array of ScenarioManifestItem exposed through scenarios, keeping the raw text in
 * returnedXml. Malformed XML is logged, shown to the user and rethrown. An unrecognised simulation
 * sets a localized responseMessage and logs the action. Other statuses go to DefaultHandler.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class GetManifestRequest : SimWebRequest
	{
		public ScenarioManifestItem[] scenarios;
		public string returnedXml;
		
		private GetManifestRequest(string url, WWWForm formData) : base(url, "manifest", true, formData)
		{
			
		}

		public static GetManifestRequest Create(string url, int simulationId)
		{
			var formData = new WWWForm();
			// "G" is the general numeric format, so the id is sent as plain digits, for example 42
			// becomes "42".
			formData.AddField("simulationID", simulationId.ToString("G"));
			
			return new GetManifestRequest(url, formData);
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, false);

			var content = unityWebRequest.downloadHandler.text;

			switch (status)
			{
				case SC.OK:
					Debug.Log("Scenario Manifest Received");
					// Stored before parsing, so the raw reply is kept even when deserialization
					// throws.
					returnedXml = content;
					var serializer = new XmlSerializer(typeof(SuccessfulResponse));
					var reader = new StringReader(content);
					try
					{
						var response = (SuccessfulResponse)serializer.Deserialize(reader);
						scenarios = response.scenarios;
					}
					catch (InvalidOperationException)
					{
						Debug.LogError("GetManifestRequest::HandleResponse::Scenario manifest was malformed.");
						// Logs whatever text the reader has not yet consumed when deserialization
						// failed.
						Debug.Log(reader.ReadToEnd());
						Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Failed to read scenario manifest"), "Error");
						// Rethrown after the message is shown, so the caller still sees the
						// failure and scenarios keeps its previous value.
						throw;
					}
					break;
				case SC.PRECONDITION_FAILED:
					Debug.Log("Simulation not recognised");
					responseMessage = LocalizationManager.GetTranslation("Menus/Login/Unknown Simulation");
					Globals.sessionManager.LogAction("get manifest failure", "unknown simulation!");
					break;
				default:
					DefaultHandler(unityWebRequest);
					break;
			}
		}
		[Serializable, XmlRoot("scenarios")]
		public class SuccessfulResponse
		{
			/// <summary>
			/// Maps every scenario child element of the scenarios root element to one entry of this
			/// array.
			/// </summary>
			[XmlElement("scenario")]
			public ScenarioManifestItem[] scenarios;
		}
	}
}
