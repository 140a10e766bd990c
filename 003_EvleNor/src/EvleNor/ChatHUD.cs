using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using EvleNor.Helpers;

namespace EvleNor
{
	/// <summary>
	/// ChatHUD, an example multiplayer feature.
	/// </summary>
	public class ChatHUD : HUD
	{
		/// <summary>
		/// Opens the HUD once a connection or server starts; each chat message is added to its entries.
		/// </summary>
		private string chatText = "";
		private Vector2 chatScrollPosition;
		public List<string> chatEntries = new List<string>();

		// RPCs
		public void ChatMessage(string sender, string message)
		{
			chatEntries.Add(sender + ": " + message);
		}

		// Callbacks
		private void OnConnectedToServer()
		{
			this.open();
		}
		
		private void OnServerInitialized()
		{
			this.open();
		}
	}
}
