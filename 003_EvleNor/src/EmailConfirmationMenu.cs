/*
 * Menu shown while the signed-in account's email is unconfirmed. On enable it shows the standard
 * prompt for the current email and starts a coroutine that polls the webserver every five seconds.
 * A confirmed result closes the menu and runs first-time setup, and a bounce result switches
 * between the standard and bounced layouts. The user can resend to a corrected address, log out
 * with cancel, or click a bug-report link in the instructions to open the feedback form.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using EvleNor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EmailConfirmationMenu : Menu, IPointerClickHandler
{
	/// <summary>
	/// Standard shows the spinner and prefills the current email; BouncyEmail hides the spinner and
	/// clears the input so a new address must be typed.
	/// </summary>
	private enum Mode
	{
		Standard,
		BouncyEmail
	}

	//===========================================================================================================

	private const string BUG_REPORT_LINK_ID = "bug_report";

	[SerializeField] private Button cancelButton;
	[SerializeField] private Button updateAndSendButton;

	[SerializeField] private TMPro.TextMeshProUGUI titleText;
	[SerializeField] private TMPro.TextMeshProUGUI instructionsText;
	[SerializeField] private TMPro.TextMeshProUGUI emailFeedbackText;
	[SerializeField] private TMPro.TMP_InputField emailInput;

	[SerializeField] private GameObject spinner;

	//===========================================================================================================

	private Mode mode;

	//===========================================================================================================

	protected override void Awake()
	{
		// Cancel ends the session through the session manager instead of only closing this menu.
		cancelButton.onClick.AddListener(() => Globals.sessionManager.Logout(true));
		updateAndSendButton.onClick.AddListener(() => UpdateEmail(emailInput.text));

		base.Awake();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		SetModeStandard(Globals.authenticationInfo.email);

		// A coroutine starts on every enable; coroutines started here stop when this GameObject is
		// deactivated.
		StartCoroutine(EmailCheckCoroutine());
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Get the mouse cursor's intersect with any links (if it did) and identify the link.
		int linkIndex = TMPro.TMP_TextUtilities.FindIntersectingLink(instructionsText, Input.mousePosition, null);

		// -1 means the cursor is over no link, so clicks elsewhere on the menu do nothing.
		if (linkIndex == -1)
			return;

		TMPro.TMP_LinkInfo linkInfo = instructionsText.textInfo.linkInfo[linkIndex];

		// Only the link tagged bug_report in the instructions markup is handled.
		if (linkInfo.GetLinkID() == BUG_REPORT_LINK_ID)
		{
			FeedbackFormMenu feedbackFormMenu = Globals.MenuGameObject.GetComponent<FeedbackFormMenu>();

			if (feedbackFormMenu)
				feedbackFormMenu.open(false);
			else
				Debug.LogError("Could not open feedback form menu");
		}
	}

	//===========================================================================================================

	private IEnumerator EmailCheckCoroutine()
	{
		while (gameObject.activeSelf)
		{
			// The first check happens five seconds after enabling, not at once.
			yield return new WaitForSeconds(5);

			WebserverManager.RunWebRequest(new CheckEmailConfirmationRequest(Globals.webserverManager.ApiCallBaseUrl, (emailConfirmed, emailBouncy) =>
			{
				var email = Globals.authenticationInfo.email;

				// After closing, the bounce checks below still run on the same result.
				if (emailConfirmed)
				{
					SimMainMenuSingleton.instance.EmailConfirmationMenu.close(true, false);

					Globals.authenticationInfo.confirmedEmail = true;
					Globals.RunFirstTimeSetup();
				}

				// The layout switches only when the bounce state changes, so a repeated result
				// every five seconds does not clear the address the user is typing.
				if (emailBouncy && mode == Mode.Standard)
				{
					SetModeBouncyEmail(email);
				}
				else if (!emailBouncy && mode == Mode.BouncyEmail)
				{
					SetModeStandard(email);
				}
			}));
		}
	}

	/// <summary>
	/// Shows a green in-progress message, then on success stores the new email and hides the
	/// message; on failure shows a red message with the address and the server's text.
	/// </summary>
	private void UpdateEmail(string newEmail)
	{
		emailFeedbackText.gameObject.SetActive(true);
		emailFeedbackText.text = LocalizationManager.GetTranslation("Menus/EmailConfirmation/UpdatingEmail");
		emailFeedbackText.color = new Color(0.352f, 0.85f, 0.352f);

		WebserverManager.RunWebRequest(UpdateEmailAndResendConfirmationRequest.Create(Globals.webserverManager.ApiCallBaseUrl, newEmail, response =>
		{
			if (response.successful)
			{
				emailFeedbackText.gameObject.SetActive(false);
				Globals.authenticationInfo.email = newEmail;

				// In bounced mode, a successful call that did not change the address keeps the
				// bounced layout; otherwise the standard layout reloads with the new email.
				if (mode == Mode.Standard || response.email_changed)
					SetModeStandard(newEmail);
			}
			else
			{
				emailFeedbackText.gameObject.SetActive(true);
				emailFeedbackText.text = LocalizationHelper.GetParameterizedTranslation("Menus/EmailConfirmation/EmailInputInvalid", new KeyValuePair<string, string>("email", newEmail), new KeyValuePair<string, string>("message", response.message));
				emailFeedbackText.color = new Color(1, 0, 0);
			}
		}));
	}

	private void SetModeBouncyEmail(string email)
	{
		mode = Mode.BouncyEmail;

		instructionsText.text = LocalizationHelper.GetParameterizedTranslation("Menus/EmailConfirmation/Body/Bounced", new KeyValuePair<string, string>("EMAIL", email));
		titleText.text = LocalizationManager.GetTranslation("Menus/EmailConfirmation/Title/Bounced");

		spinner.SetActive(false);

		emailInput.text = "";
	}

	private void SetModeStandard(string email)
	{
		mode = Mode.Standard;

		instructionsText.SetText(LocalizationHelper.GetParameterizedTranslation("Menus/EmailConfirmation/Body/Standard", new KeyValuePair<string, string>("EMAIL", email)));
		titleText.text = LocalizationManager.GetTranslation("Menus/EmailConfirmation/Title/Standard");

		spinner.SetActive(true);

		emailInput.text = email;
	}
}
