// Stand-in for the engine's UnityEngine.UI.InputField (Unity): text, validation, focus and the value-changed and end-edit events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		string m_Text = "";
		int m_Caret, m_Anchor;
		ContentType m_ContentType;
		CharacterValidation m_CharacterValidation;

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public OnValidateInput onValidateInput { get; set; }
		public Graphic placeholder { get; set; }
		public bool readOnly { get; set; }
		[field: NonSerialized] public bool isFocused { get; private set; }

		public string text { get => m_Text; set => SetText(value, true); }

		public int caretPosition
		{
			get => m_Caret;
			set { m_Caret = m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); }
		}

		/// <summary>
		/// Only the character validation follows the content type; Unity also sets the line, input
		/// and keyboard types, masking Password and Pin.
		/// </summary>
		public ContentType contentType
		{
			get => m_ContentType;
			set
			{
				if (m_ContentType == value) return;
				m_ContentType = value;
				switch (value)
				{
					case ContentType.IntegerNumber: case ContentType.Pin: m_CharacterValidation = CharacterValidation.Integer; break;
					case ContentType.DecimalNumber: m_CharacterValidation = CharacterValidation.Decimal; break;
					case ContentType.Alphanumeric: m_CharacterValidation = CharacterValidation.Alphanumeric; break;
					case ContentType.Name: m_CharacterValidation = CharacterValidation.Name; break;
					case ContentType.EmailAddress: m_CharacterValidation = CharacterValidation.EmailAddress; break;
					case ContentType.Custom: break;
					default: m_CharacterValidation = CharacterValidation.None; break;
				}
			}
		}

		public CharacterValidation characterValidation
		{
			get => m_CharacterValidation;
			set { if (m_CharacterValidation == value) return; m_CharacterValidation = value; m_ContentType = ContentType.Custom; }
		}

		// As in the engine: an unchanged text does nothing; otherwise each character passes the validation.
		void SetText(string value, bool sendCallback)
		{
			if (text == value) return;
			value = (value ?? "").Replace("\0", string.Empty);
			if (onValidateInput != null || characterValidation != CharacterValidation.None)
			{
				m_Text = "";
				var validate = onValidateInput ?? Validate;
				m_Caret = m_Anchor = value.Length;
				foreach (char ch in value)
				{
					char c = validate(m_Text, m_Text.Length, ch);
					if (c != 0) m_Text += c;
				}
			}
			else m_Text = value;
			m_Caret = Mathf.Min(m_Caret, m_Text.Length);
			m_Anchor = Mathf.Min(m_Anchor, m_Text.Length);
			if (sendCallback) onValueChanged.Invoke(m_Text);
			UpdatePlaceholder();
		}

		public void ForceLabelUpdate() { UpdatePlaceholder(); }

		void UpdatePlaceholder() { if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(m_Text); }

		// Name and e-mail validation, which need the engine's text rules, let every character through here.
		protected char Validate(string text, int pos, char ch)
		{
			switch (characterValidation)
			{
				case CharacterValidation.Integer:
				case CharacterValidation.Decimal:
					bool cursorBeforeDash = pos == 0 && text.Length > 0 && text[0] == '-';
					bool selectionAtStart = m_Caret == 0 || m_Anchor == 0;
					if (!cursorBeforeDash)
					{
						if (ch >= '0' && ch <= '9') return ch;
						if (ch == '-' && (pos == 0 || selectionAtStart)) return ch;
						if ((ch == '.' || ch == ',') && characterValidation == CharacterValidation.Decimal && text.IndexOfAny(new[] { '.', ',' }) == -1) return ch;
					}
					return '\0';
				case CharacterValidation.Alphanumeric:
					return (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') ? ch : '\0';
				default:
					return ch;
			}
		}

		/// <summary>
		/// Focus takes effect at once with all text selected; Unity only flags the field and
		/// focuses it in its next LateUpdate.
		/// </summary>
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable() || isFocused) return;
			isFocused = true;
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
			m_Anchor = 0;
			m_Caret = m_Text.Length;
		}

		public void DeactivateInputField()
		{
			if (!isFocused) return;
			isFocused = false;
			UpdatePlaceholder();
			if (IsInteractable()) onEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
		public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
		protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}

		// Typing as the user does: the field takes focus with its text selected, each key replaces the selection and passes
		// the validation (an empty entry erases it), then the user leaves the field and onEndEdit fires.
		public void Type(string input)
		{
			ActivateInputField();
			if (!isFocused) return;
			if (input.Length == 0 && !readOnly && DeleteSelection()) onValueChanged.Invoke(m_Text);
			foreach (char ch in input) Append(ch);
			DeactivateInputField();
		}

		protected virtual void Append(char input)
		{
			if (readOnly) return;
			int at = Math.Min(m_Caret, m_Anchor);
			string rest = m_Text.Remove(at, Math.Abs(m_Caret - m_Anchor));
			if (onValidateInput != null) input = onValidateInput(rest, at, input);
			else if (characterValidation != CharacterValidation.None) input = Validate(rest, at, input);
			if (input == 0) return;
			DeleteSelection();
			m_Text = m_Text.Insert(m_Caret, input.ToString());
			m_Caret = m_Anchor = m_Caret + 1;
			onValueChanged.Invoke(m_Text);
		}

		bool DeleteSelection()
		{
			if (m_Caret == m_Anchor) return false;
			int start = Math.Min(m_Caret, m_Anchor);
			m_Text = m_Text.Remove(start, Math.Abs(m_Caret - m_Anchor));
			m_Caret = m_Anchor = start;
			return true;
		}
	}
}
