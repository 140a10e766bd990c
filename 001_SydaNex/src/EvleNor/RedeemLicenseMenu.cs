/*
 * Lets the user type and submit a license key and shows the server's reply. Submit builds a
 * RedeemLicenseRequest from the key set through SetKey and hands it to WebserverManager. Update
 * then polls that request until its status changes. Characters typed into the input pass through
 * FilterInputCharacters, which accepts only digits and dashes and appends a dash after each run of
 * four digits at the end.
 */
using System.Linq;
using System.Text;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
	public class RedeemLicenseMenu : Menu
	{
		public static readonly Color ErrorColor = new Color(122.0f, 0.0f, 0.0f);
		public static readonly Color SuccessColor = new Color(0.0f, 122.0f, 0.0f);

		public Text feedback;
		public InputField input;

		private RedeemLicenseRequest pendingRedeemLicenseRequest;
		private string key = "";
		private bool validatingInput;

		protected override void Awake()
		{
			base.Awake();
			input.onValidateInput = FilterInputCharacters;
		}

		private void Update()
		{
			// The result is shown once, on the first frame after the request's status leaves 0, and
			// then the request is dropped so later frames do not overwrite the message.
			if (pendingRedeemLicenseRequest != null && pendingRedeemLicenseRequest.status != 0)
			{
				feedback.color = pendingRedeemLicenseRequest.redeemLicenseSuccess ? SuccessColor : ErrorColor;
				feedback.text = pendingRedeemLicenseRequest.redeemLicenseMessage;
				pendingRedeemLicenseRequest = null;
			}
		}

		public void SetKey(string key)
		{
			this.key = key;
		}

		[UsedImplicitly]
		public void Submit()
		{
			// Uses the stored key field, not input.text, so SetKey must have been called with the
			// current text beforehand.
			pendingRedeemLicenseRequest = RedeemLicenseRequest.Create(Globals.webserverManager.ApiCallBaseUrl, key);
			WebserverManager.RunWebRequest(pendingRedeemLicenseRequest);
			// Clears any earlier result while the new request is pending.
			feedback.text = "";
		}

		public override void close(bool playSound = true, bool immediately = false)
		{
			base.close(playSound, immediately);
			feedback.text = "";
		}

		/// <summary>
		/// While validatingInput is set, characters are returned unchanged, so the dash this method
		/// appends to input.text is not filtered again.
		/// </summary>
		private char FilterInputCharacters(string text, int charIndex, char addedChar)
		{
			if (validatingInput)
			{
				return addedChar;
			}

			bool isDigit = char.IsDigit(addedChar);
			bool isDash = addedChar == '-';
			// Returning '\0' makes the InputField drop the typed character.
			if (!isDigit && !isDash) return '\0';

			//adding to the end
			if (charIndex == text.Length)
			{
				// Example: with text "1234" and a '5' typed at the end, the last four characters
				// are digits, so a dash is appended before the 5 is returned. Inserts in the
				// middle are never regrouped here.
				if (!isDash && text.Length >= 4)
				{
					string lastChars = text.Substring(text.Length - 4);
					if (lastChars.All(c => char.IsDigit(c)))
					{
						validatingInput = true;
						input.text += '-';
						validatingInput = false;
					}
				}
			}

			return addedChar;
		}

		private void OnInputChange(string newValue)
		{
			if (CheckCanonicalKeyFormat(newValue)) return;

			var caretPos = input.caretPosition;

			StringBuilder builder = new StringBuilder();
			foreach (char c in newValue)
			{
				if (c == '-') continue;

				if (builder.Length % 5 == 4)
				{
					builder.Append('-');
				}

				builder.Append(c);
			}

			input.text = builder.ToString();
			input.caretPosition = caretPos;
		}

		private bool CheckCanonicalKeyFormat(string value)
		{
			int elementIndex = 0;
			foreach (char element in value)
			{
				if (elementIndex % 5 == 4 && element != '-') return false;
				elementIndex++;
			}

			return true;
		}
	}
}
