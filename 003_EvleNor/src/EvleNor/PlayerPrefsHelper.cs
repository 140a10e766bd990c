/*
 * Reads and writes PlayerPrefs values with fallbacks, and holds the key names for username,
 * persistent login token and server URL.
 */
using UnityEngine;

namespace EvleNor
{
	public class PlayerPrefsHelper
	{
        // constants for specific prefs
        public const string PrefUsername = "user";
        public const string PrefPersistentLoginToken = "persistent_login_token";
        public const string PrefServerUrl = "server_url";

        /// <summary>
        /// Unlike the float and int getters, this stores the default when the key is missing, so
        /// later reads find it saved.
        /// </summary>
        public static string GetStringOrDefault(string key, string defaultValue)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.SetString(key, defaultValue);
            }

            if (!PlayerPrefs.HasKey(key))
            {
                return defaultValue;
            }
            else
            {
                return PlayerPrefs.GetString(key);
            }
        }

		/// <summary>
		/// Returns the default without saving it when the key is absent.
		/// </summary>
		public static float GetFloatOrDefault(string key, float defaultValue)
		{
			if (!PlayerPrefs.HasKey(key))
			{
				return defaultValue;
			}
			else
			{
				return PlayerPrefs.GetFloat(key);
			}
		}

		/// <summary>
		/// Returns the default without saving it when the key is absent.
		/// </summary>
		public static int GetIntOrDefault(string key, int defaultValue)
		{
			if (!PlayerPrefs.HasKey(key))
			{
				return defaultValue;
			}
			else
			{
				return PlayerPrefs.GetInt(key);
			}
		}
	}
}
