// Stand-in for the EasyFeedback plug-in's board-card upload client (no upload service here: every upload fails).
using System;
using System.Collections;

namespace EasyFeedback
{
	public class Trello
	{
		public AddCardResponse LastAddCardResponse;
		public bool UploadError;
		public string ErrorMessage;
		public Exception UploadException;

		public IEnumerator AddCard(string name, string description, string labelId, string listId, byte[] screenshot)
		{
			LastAddCardResponse = null;
			UploadError = true;
			ErrorMessage = "No report upload service here";
			yield break;
		}
	}

	public class AddCardResponse
	{
		public string id;
	}
}
