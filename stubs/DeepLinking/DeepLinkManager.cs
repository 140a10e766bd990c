// Stand-in for the ImaginationOverflow.UniversalDeepLinking plug-in (app links such as pharmsim://?scenarioID=12).
using System;
using System.Collections.Generic;

namespace ImaginationOverflow.UniversalDeepLinking
{
	public static class LinkProviderFactory
	{
		public static string DeferredExePath;
	}

	public class LinkActivation
	{
		public string Uri;
		public string RawQueryString;
		public Dictionary<string, string> QueryString = new Dictionary<string, string>();

		public LinkActivation(string uri)
		{
			Uri = uri;
			int q = uri.IndexOf('?');
			RawQueryString = q < 0 ? string.Empty : uri.Substring(q + 1).Split('#')[0];
			foreach (string pair in RawQueryString.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
				QueryString[key] = eq < 0 ? string.Empty : Unescape(pair.Substring(eq + 1));
			}
		}

		static string Unescape(string s)
		{
			return System.Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}

	public class DeepLinkManager
	{
		static DeepLinkManager instance;
		public static DeepLinkManager Instance => instance ??= new DeepLinkManager();

		public event Action<LinkActivation> LinkActivated;

		public void ManuallyTriggerDeepLink(string link)
		{
			LinkActivated?.Invoke(new LinkActivation(link.Trim()));
		}
	}
}
