// Stand-in for the EasyFeedback plug-in's report (title, sections, screenshot, board list and label).
using System.Collections.Generic;
using System.Text;

namespace EasyFeedback
{
	public class Report
	{
		public string Title;
		public byte[] Screenshot;
		public Label Label = new Label();
		public List List = new List();
		readonly List<KeyValuePair<string, StringBuilder>> sections = new List<KeyValuePair<string, StringBuilder>>();

		public bool HasSection(string title)
		{
			return sections.Exists(s => s.Key == title);
		}

		public StringBuilder this[string title]
		{
			get
			{
				if (!HasSection(title))
					sections.Add(new KeyValuePair<string, StringBuilder>(title, new StringBuilder()));
				return sections.Find(s => s.Key == title).Value;
			}
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (var s in sections)
				text.Append("## ").AppendLine(s.Key).AppendLine(s.Value.ToString());
			return text.ToString();
		}
	}

	public class Label
	{
		public string id;
	}

	public class List
	{
		public string id;
	}
}
