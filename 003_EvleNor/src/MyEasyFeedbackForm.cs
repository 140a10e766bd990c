using EasyFeedback;
using System.Collections;
using System.IO;
using UnityEngine;

public class MyEasyFeedbackForm : FeedbackForm
{
	public EvleNor.FeedbackFormMenu requesting;
	
	/// <summary>
	/// Empty override turns off the base form's per-frame behaviour.
	/// </summary>
	protected override void Update()
	{

	}

	public override void Hide()
	{
		Form.gameObject.SetActive(false);

		// Remove temp screenshot if not storing locally
		if (!Config.StoreLocal && IncludeScreenshot && File.Exists(screenshotPath))
			File.Delete(screenshotPath);

		// Cleared so the next open generates a new path.
		screenshotPath = string.Empty;

		if (ssCoroutine != null)
			StopCoroutine(ssCoroutine);

		ssCoroutine = null;

		OnFormClosed.Invoke();
	}

	protected override IEnumerator screenshotAndOpenForm()
	{
		if (IncludeScreenshot)
		{
			// Generate screenshot file path
			var ssFileName = "debug-" + UnityEngine.Random.Range(0, 999).ToString() +
				"_" + System.DateTime.Now.ToString("MMddyyyy-HHmmss") + ".png";

			screenshotPath = Path.Combine(UnityEngine.Application.persistentDataPath, ssFileName);

			// Only if it doesn't already exist
			if (!File.Exists(screenshotPath))
				UnityEngine.ScreenCapture.CaptureScreenshot(screenshotPath);

			// initial wait
			yield return new WaitForSeconds(0.1f);

			// Wait a maximum of 1 second for the screenshot
			for (float timeWaited = 0.1f; !File.Exists(screenshotPath) && timeWaited < 1.0f; timeWaited += 0.1f)
				yield return new WaitForSeconds(0.1f);

			// If still doesn't exist
			if (!File.Exists(screenshotPath))
			{
				showAlert("Could not attach screenshot");
				// Don't abort as bug report is still useful without screenshot
			}
			else
			{
				// Bytes are read now, so the report no longer depends on the file.
				CurrentReport.Screenshot = File.ReadAllBytes(screenshotPath);
			}
		}

		// The mouse is released before showing the form so it can be clicked.
		releaseMouse();

		EnableForm();
		Form.gameObject.SetActive(true);

		OnFormOpened.Invoke();
	}

	protected override IEnumerator submitAsync()
	{
		DisableForm();
		submitting = true;

		showAlert("Submitting...");
		OnFormSubmitted.Invoke();

		if (!Config.StoreLocal)
		{
			// The null fallbacks keep the card request from getting null fields.
			yield return trello.AddCard(
				CurrentReport.Title ?? "[no summary]",
				CurrentReport.ToString() ?? "[no detail]",
				CurrentReport.Label.id ?? "",
				CurrentReport.List.id,
				CurrentReport.Screenshot
				);

			// Files are attached only when a card was created without an upload error.
			if (trello.LastAddCardResponse != null && !trello.UploadError)
				yield return attachFilesAsync(trello.LastAddCardResponse.id);
		}
		else
		{
			Debug.Log(writeLocal(CurrentReport));
		}


		// Added this to close the modal menu rather than the form
		if (requesting != null)
			requesting.close(false, false);


		if (!Config.StoreLocal && trello.UploadError)
		{
			// On upload failure a local copy is written so the report is not lost.
			Debug.Log(writeLocal(CurrentReport));
			showAlert("Error: Failed to upload report!\n " + trello.ErrorMessage);

			if (trello.UploadException != null)
				Debug.LogException(trello.UploadException);
			else
				Debug.LogError(trello.ErrorMessage);
		}
		else
		{
			showAlert("Feedback submitted successfully!");
		}

		submitting = false;
		// Resets the report so the next submission starts empty.
		initCurrentReport();
	}
}
