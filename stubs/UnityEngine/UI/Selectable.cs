// Stand-in for the engine's UnityEngine.UI selectables (Unity): Selectable, Button, Toggle, Slider, Scrollbar, ScrollRect.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public float colorMultiplier;
		/// <summary>
		/// Unity's defaultColorBlock also sets five state colors and a fade duration; this stub's
		/// block carries only the multiplier.
		/// </summary>
		public static ColorBlock defaultColorBlock => new ColorBlock { colorMultiplier = 1f };
	}

	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
	{
		static readonly List<Selectable> s_Selectables = new List<Selectable>();
		bool m_Interactable = true;

		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public Image image { get; set; }

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}

		/// <summary>
		/// Unity's IsInteractable is also false when an enclosing CanvasGroup blocks interaction;
		/// this stub returns only its own flag.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }

		protected override void OnEnable() { base.OnEnable(); s_Selectables.Add(this); }
		protected override void OnDisable() { s_Selectables.Remove(this); base.OnDisable(); }

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }

		public virtual Selectable FindSelectableOnUp() { return FindSelectable(transform.rotation * Vector3.up); }
		public virtual Selectable FindSelectableOnDown() { return FindSelectable(transform.rotation * Vector3.down); }

		// The nearest interactable selectable lying in the direction, scored as Unity's automatic navigation does.
		public Selectable FindSelectable(Vector3 dir)
		{
			// Unity measures between points on the edges of the RectTransforms and skips
			// selectables whose navigation mode is None; this stub measures between transform
			// positions and checks only interactability.
			dir = dir.normalized;
			Vector3 pos = transform.position;
			float maxScore = float.NegativeInfinity;
			Selectable best = null;
			foreach (var sel in s_Selectables)
			{
				if (sel == this || !sel.IsInteractable()) continue;
				Vector3 v = sel.transform.position - pos;
				float dot = Vector3.Dot(dir, v);
				if (dot <= 0) continue;
				float score = dot / v.sqrMagnitude;
				if (score > maxScore) { maxScore = score; best = sel; }
			}
			return best;
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		// A click as the user makes it: only an active, enabled and interactable button runs its listeners.
		public void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn { get => m_IsOn; set => Set(value, true); }

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		// A click as the user makes it: only an active, enabled and interactable toggle flips.
		public void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_Value, m_MinValue, m_MaxValue = 1f;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
		public virtual float value { get => m_Value; set => Set(value, true); }
		public bool wholeNumbers { get; set; }

		protected virtual void Set(float input, bool sendCallback)
		{
			float newValue = Mathf.Clamp(wholeNumbers ? Mathf.Round(input) : input, minValue, maxValue);
			if (m_Value == newValue) return;
			m_Value = newValue;
			if (sendCallback) onValueChanged.Invoke(newValue);
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		float m_Value;
		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
		public float value { get => Mathf.Clamp01(m_Value); set => Set(value, true); }

		void Set(float input, bool sendCallback)
		{
			float current = value;
			m_Value = input;
			if (current == value) return;
			if (sendCallback) onValueChanged.Invoke(value);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		float m_VerticalNormalizedPosition = 1f;
		public Scrollbar verticalScrollbar { get; set; }
		public float scrollSensitivity { get; set; } = 1f;
		public Vector2 velocity { get; set; }

		// No layout here: the position is kept as set and handed to the vertical scrollbar, as the engine does after a move.
		public float verticalNormalizedPosition
		{
			get => m_VerticalNormalizedPosition;
			set { m_VerticalNormalizedPosition = value; if (verticalScrollbar != null) verticalScrollbar.value = value; }
		}

		public virtual void StopMovement() { velocity = Vector2.zero; }
	}
}
