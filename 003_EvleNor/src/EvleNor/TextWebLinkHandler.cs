using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace EvleNor
{
	/// <summary>
	/// Custom hyperlink handler that supports opening a web browser, used by URI links in the manual pdf
	/// </summary>
	public class TextWebLinkHandler : MonoBehaviour, IPointerClickHandler {
   
		[SerializeField]
		private TextMeshProUGUI text;

		public TextMeshProUGUI Text
		{
			get
			{
				return text;
			}	
		}
       
		public void OnPointerClick(PointerEventData eventData)
		{
			// Uses the menu's UI camera for the hit test, so this needs SimMainMenuSingleton to
			// exist.
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(Text, Input.mousePosition, SimMainMenuSingleton.instance.uiCamera);
			if (linkIndex == -1)
			{
				return;
			}

			TMP_LinkInfo linkInfo = Text.textInfo.linkInfo[linkIndex];
			// Strips single quotes that may wrap the link ID in the markup.
			var linkID = linkInfo.GetLinkID().Trim('\'');
			Application.OpenURL(linkID);
			Debug.Log("Opening url: " + linkID);
		}
	}
}
