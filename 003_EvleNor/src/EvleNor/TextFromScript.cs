/*
 * On each enable, calls FindScript and then SearchMembers, casts the result to a string (empty
 * when null), and writes it to the first of uiInput, uiText or tmpUIText that is set, centring the
 * TextMeshPro text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EvleNor
{
	public class TextFromScript : ReflectionValueGrabber
	{
		public InputField uiInput;
		public Text uiText;
		public TextMeshProUGUI tmpUIText;
		
		void OnEnable()
		{
			FindScript();
			
			object lastMember = SearchMembers();
			
			string text = "";
			if(lastMember != null)
			{
				text = (string)lastMember;
			}
			
			// Set the value text field
			if(uiInput != null)
			{
				uiInput.text = text;
			}
			else if(uiText!= null)
			{
				uiText.text = text;
			}
			else if(tmpUIText!= null)
			{
				tmpUIText.text = text;
				tmpUIText.alignment = TextAlignmentOptions.Center;
			}
			else
			{
				Debug.Log("TextFromScript::OnEnable::No uiInput or uiText set.");
			}
		}
	}
}
