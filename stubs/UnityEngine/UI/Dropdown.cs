// Stand-in for the engine's UnityEngine.UI.Dropdown (Unity): options, value and its event; the list is not drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text { get; set; }
			public Sprite image { get; set; }
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		List<OptionData> m_Options = new List<OptionData>();
		int m_Value;

		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		public List<OptionData> options { get => m_Options; set => m_Options = value; }

		// As in the engine: an unchanged value or an empty list does nothing; otherwise the value is clamped and the event fires.
		public int value
		{
			get => m_Value;
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				onValueChanged.Invoke(m_Value);
			}
		}

		// The shown caption is not drawn here; the value and options are what a host reads.
		public void RefreshShownValue() { }

		public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); }
		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); }

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
		}

		public void Hide() { }
	}
}
