// Stand-in for the EasyFeedback plug-in's PlayerInfoCollector (adds a player-info section to each report).
using System.Runtime.InteropServices;
using UnityEngine;

namespace EasyFeedback
{
	public class PlayerInfoCollector : MonoBehaviour
	{
		public string SectionTitle = "Player Info";
		protected FeedbackForm Form;

		protected virtual void Awake()
		{
			Form = GetComponentInParent<FeedbackForm>();
			if (Form != null)
				Form.OnFormSubmitted.AddListener(FormSubmitted);
		}

		public virtual void FormSubmitted()
		{
			Form.CurrentReport[SectionTitle].AppendLine("OS: " + RuntimeInformation.OSDescription);
		}
	}
}
