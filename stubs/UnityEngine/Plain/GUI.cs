// Stand-in for the engine's immediate-mode GUI and Gizmos (Unity): they keep what is set and draw nothing.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle box { get; set; } = new GUIStyle();
	}

	[System.Serializable]
	public class GUIContent
	{
		public GUIContent(string text) { this.text = text; }

		public string text { get; set; }
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; }
	}

	public static class GUIUtility
	{
		/// <summary>
		/// Kept only in memory here; Unity uses the system clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = "";
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class SystemInfo
	{
		static string id;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id != null) return id;
				using var sha = System.Security.Cryptography.SHA1.Create();
				// Hashes the machine and user name, so the value differs from Unity's.
				byte[] h = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName + "/" + System.Environment.UserName));
				return id = System.Convert.ToHexString(h).ToLowerInvariant();
			}
		}
	}
}
