// Stand-in for the EasyFeedback plug-in's feedback form (bug reports; uploads nothing here).
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EasyFeedback
{
	public class FeedbackForm : MonoBehaviour
	{
		public RectTransform Form;
		public EFConfig Config = new EFConfig();
		public bool IncludeScreenshot = true;
		public Report CurrentReport;
		public UnityEvent OnFormOpened = new UnityEvent();
		public UnityEvent OnFormClosed = new UnityEvent();
		public UnityEvent OnFormSubmitted = new UnityEvent();

		protected string screenshotPath = string.Empty;
		protected Coroutine ssCoroutine;
		protected bool submitting;
		protected Trello trello = new Trello();

		protected virtual void Awake()
		{
			initCurrentReport();
		}

		protected virtual void Update()
		{
		}

		public void Show()
		{
			ssCoroutine = StartCoroutine(screenshotAndOpenForm());
		}

		public void Submit()
		{
			StartCoroutine(submitAsync());
		}

		public virtual void Hide()
		{
			Form.gameObject.SetActive(false);
			OnFormClosed.Invoke();
		}

		/// <summary>
		/// Opens the form at once and captures no screenshot, unlike the plug-in, which takes one
		/// before showing the form.
		/// </summary>
		protected virtual IEnumerator screenshotAndOpenForm()
		{
			EnableForm();
			Form.gameObject.SetActive(true);
			OnFormOpened.Invoke();
			yield break;
		}

		/// <summary>
		/// Saves the report under persistentDataPath whatever Config.StoreLocal says, and sends
		/// nothing. The plug-in uploads the report as a Trello card.
		/// </summary>
		protected virtual IEnumerator submitAsync()
		{
			submitting = true;
			OnFormSubmitted.Invoke();
			showAlert(writeLocal(CurrentReport));
			submitting = false;
			initCurrentReport();
			yield break;
		}

		protected virtual IEnumerator attachFilesAsync(string cardId)
		{
			yield break;
		}

		protected void initCurrentReport()
		{
			CurrentReport = new Report();
		}

		protected string writeLocal(Report report)
		{
			string dir = Path.Combine(Application.persistentDataPath, "Feedback", System.DateTime.Now.ToString("MMddyyyy-HHmmss"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "report.txt"), (report.Title ?? "") + "\n\n" + report);
			if (report.Screenshot != null)
				File.WriteAllBytes(Path.Combine(dir, "screenshot.png"), report.Screenshot);
			return "Feedback report saved to " + dir;
		}

		protected void showAlert(string message)
		{
			Debug.Log("Feedback: " + message);
		}

		protected void releaseMouse()
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		protected void EnableForm()
		{
			SetInteractable(true);
		}

		protected void DisableForm()
		{
			SetInteractable(false);
		}

		void SetInteractable(bool on)
		{
			foreach (Selectable s in Form.GetComponentsInChildren<Selectable>(true))
				s.interactable = on;
		}
	}

	public class EFConfig
	{
		public bool StoreLocal;
	}
}
