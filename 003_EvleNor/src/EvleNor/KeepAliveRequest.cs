/*
 * Calls keep_alive and passes the parsed reply, which holds the server's max_inactivity_seconds,
 * to the onComplete callback. Any status other than SC.OK invokes the callback with a null reply,
 * so the callback must handle null.
 */
using System;
using I2.Loc;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor
{
	public class KeepAliveRequest : SimWebRequest
	{
		private readonly Action<KeepAliveRequest, SuccessfulResponse> onComplete;

		public KeepAliveRequest(string url, Action<KeepAliveRequest, SuccessfulResponse> onComplete) : base(url, "keep_alive", false)
		{
			this.onComplete = onComplete;
		}

		protected override void HandleResponse(UnityWebRequest unityWebRequest)
		{
			CompleteRequest(unityWebRequest, true);
			var content = unityWebRequest.downloadHandler.text;

			if (status == SC.OK)
			{
				var response = JsonUtility.FromJson<SuccessfulResponse>(content);
				onComplete?.Invoke(this, response);
			}
			else
			{
				onComplete?.Invoke(this, null);
			}
		}

		[Serializable]
		public class SuccessfulResponse
		{
			public int max_inactivity_seconds;
		}
	}
}
