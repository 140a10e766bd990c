using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace EvleNor
{
	//"My hotkey bar","enable","does the thing I want" etc.
	[System.Serializable]
	public class SessionLog {

		public string uid;
		/// <summary>
		/// Serialized along with uid and loggedActions; the session time and flags marked
		/// NonSerialized stay out of the saved file.
		/// </summary>
		public bool serverReceived = false;

		public LoggedAction[] loggedActions;

		[NonSerialized]
		public DateTime sessionStartTime;
        [NonSerialized]
        public bool started = false;
        [NonSerialized]
        public bool completed = false;

        [NonSerialized]
        public string filepath;

		private List<LoggedAction> logList;

		/// <summary>
		/// Must be called before LogAction, since logList is created only here.
		/// </summary>
		public void BeginSession() {
            logList = new List<LoggedAction>();
            sessionStartTime = DateTime.Now;
            serverReceived = false;
            started = true;
            completed = false;

            var playerId = Globals.webserverManager != null ? Globals.webserverManager.playerID : "-1";
            // The uid joins player id, device id and start time to the second, e.g.
            // "42_<device>_20240101093000"; a missing webserver manager gives player id "-1".
            uid = playerId + "_" + SystemInfo.deviceUniqueIdentifier + "_" + sessionStartTime.ToString("yyyyMMddHHmmss");
            // The file is named by start time only, so two sessions started within the same second
            // share one path.
            filepath = Application.persistentDataPath + "/PlayerLogs/" + sessionStartTime.ToString("yyyyMMddHHmmss");

            Directory.CreateDirectory(Application.persistentDataPath + "/PlayerLogs");
		}

        public void LogAction(string action, string value)
        {
			// Once the log is finalised, further actions are dropped.
			if(!completed) {//start off by making it so any more than this adds stop the logging.
                var loggedAction = new LoggedAction(action, value);
                logList.Add(loggedAction);
			}
        }

		/// <summary>
		/// Runs only once per session; any existing file at the path is replaced by the final log.
		/// </summary>
		public void FinaliseLog() {
			if(!completed) {
				loggedActions = logList.ToArray();//convert this list of logs to an array for the server (ffffff)
                completed = true;
                if (File.Exists(filepath)) {
					Debug.LogError("SessionLog::FinaliseLog::Tried to save over an existing log file? Deleting existing..." + filepath);
					File.Delete(filepath);
				}
				SaveToFile();
			}
        }

        //quietly save the current log, can resume later
        public void SaveToFile() {
        
			// Before finalising, the array is built once and then reused, so actions logged after
			// an earlier save are left out of later saves.
			if(loggedActions == null) {
	            loggedActions = logList.ToArray();//convert this list of logs to an array for the server (ffffff)
			}

            string jsonLog = JsonUtility.ToJson(this);
            File.WriteAllText(filepath, jsonLog);
        }

        public void DeleteLog() {
            File.Delete(filepath);
        }
    }
}
