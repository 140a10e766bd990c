// Stand-in for the engine's UnityEngine.Application (a player on Linux), PlayerPrefs, JsonUtility and Resources (Unity): data under SIM_DATA_DIR, prefs in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Application
	{
		public static bool quitRequested;
		public static event Action quitting;

		internal static string Folder(string sub)
		{
			string root = Environment.GetEnvironmentVariable("SIM_DATA_DIR");
			if (string.IsNullOrEmpty(root)) root = Path.Combine(Directory.GetCurrentDirectory(), "SimData");
			string path = Path.GetFullPath(Path.Combine(root, sub));
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// The folder sits under SIM_DATA_DIR, or SimData in the working folder, and is created if
		/// missing on each read; Unity instead uses a per-user folder named from the player
		/// settings.
		/// </summary>
		public static string persistentDataPath => Folder("persistent");
		public static string dataPath => Folder("data");
		public static string streamingAssetsPath => Folder("data/StreamingAssets");
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		/// <summary>
		/// This is always "1.0" here, unlike Unity, which returns the version set in the player
		/// settings.
		/// </summary>
		public static string version => "1.0";
		public static string identifier => "com.simulation.player";

		public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.sceneNames.Contains(levelName);
		/// <summary>
		/// This only writes the address to standard output, while Unity hands it to the system,
		/// which opens it in a browser or other handler.
		/// </summary>
		public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);

		public static void Quit()
		{
			quitRequested = true;
			EngineLoop.Quit();
			SceneManagement.SceneManager.Fire(quitting);
		}
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WebGLPlayer }

	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string FilePath => Path.Combine(Application.Folder(""), "PlayerPrefs.json");

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
					prefs = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>() : new Dictionary<string, object>();
				return prefs;
			}
		}

		/// <summary>
		/// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save is called or the player quits.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		// A value set in this run, or read back from the file (where numbers come back as long and double).
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		internal static void Clear() => prefs = null;
	}

	public static class JsonUtility
	{
		// Like the engine's serializer: public fields and [SerializeField] private fields, no properties.
		sealed class FieldsOnly : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				var list = new List<MemberInfo>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
					list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
				return list;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
		static readonly JsonSerializerSettings reading = new JsonSerializerSettings { ContractResolver = settings.ContractResolver, ObjectCreationHandling = ObjectCreationHandling.Replace, NullValueHandling = NullValueHandling.Ignore };

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

		public static T FromJson<T>(string json)
		{
			try { return JsonConvert.DeserializeObject<T>(json, reading); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		}
	}

	public static class Resources
	{
		public static Func<string, Type, Object> provider;
		public static Func<string, Type, Object[]> allProvider;

		public static Object Load(string path) => Load(path, typeof(Object));
		/// <summary>
		/// With no provider set, every path gives null; Unity looks the asset up in the project's
		/// Resources folders.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance) => provider?.Invoke(path, systemTypeInstance);
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static T[] LoadAll<T>(string path) where T : Object
		{
			// Without an allProvider, the result holds at most the one asset that Load finds at
			// that exact path, where Unity gives every matching asset in the folder.
			Object[] all = allProvider?.Invoke(path, typeof(T)) ?? new[] { Load(path, typeof(T)) };
			return all.OfType<T>().ToArray();
		}
	}
}
