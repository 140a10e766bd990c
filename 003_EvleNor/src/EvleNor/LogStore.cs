/*
 * Keeps an in-memory list of SessionLog entries read from JSON files in the PlayerLogs folder
 * under Application.persistentDataPath, loading it on first access. Files that fail to parse are
 * deleted during the load. MarkAsReceived deletes the files of logs the server has received, and
 * CleanLogs also drops such logs from the list unless KeepLocalCopy is set.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EvleNor
{
	public class LogStore
	{
		private List<SessionLog> _sessionLogs;
		public bool KeepLocalCopy = false;

		public List<SessionLog> sessionLogs
		{
			get
			{
				// Once loaded, the list is reused until LoadSessionLogs is called again, which
				// replaces it with a fresh read from disk.
				if (_sessionLogs == null)
				{
					LoadSessionLogs();
				}

				return _sessionLogs;
			}
		}

		public void LoadSessionLogs()
		{
			_sessionLogs = new List<SessionLog>();
			try
			{
				// Creating the folder first keeps GetFiles from failing on a first run; it does
				// nothing when the folder already exists.
				Directory.CreateDirectory(Application.persistentDataPath + "/PlayerLogs");
				var allLogPaths = Directory.GetFiles(Application.persistentDataPath + "/PlayerLogs");
				foreach (var path in allLogPaths)
				{
					var json = File.ReadAllText(path);
					SessionLog log = null;
					try {
						if (json != null )
						{
							log = JsonUtility.FromJson<SessionLog>(json);
						}
					}
					catch (System.ArgumentException)
					{
						Debug.Log("Error reading logfile " + path + "; deleting corrupt log:");
						Debug.Log("[START LOG]\n" + json + "\n[END LOG]\n");
						File.Delete(path);
						log = null;
					}
					if (log != null)
					{
						log.filepath = path;
						_sessionLogs.Add(log);
					}
				}
			}
			catch (System.UnauthorizedAccessException)
			{
				// The list keeps only the logs added before access failed, possibly none.
				Debug.Log("Unable to access log directory - logs will not be saved!");
			}

		}

		public void CleanLogs()
		{
			// Only CleanLogs checks KeepLocalCopy; MarkAsReceived deletes files either way.
			if (!KeepLocalCopy)
			{
				for (int index = 0; index < sessionLogs.Count; index++)
				{
					var log = sessionLogs[index];
					if (log.serverReceived)
					{
						log.DeleteLog();
						sessionLogs.Remove(log);
						// Since the for indexes the sessionLogs, it will cause
						// skipping over a session log when a log is removed.
						index--;
					}
				}
			}
		}

		public void MarkAsReceived(string uid)
		{
			// Every log with a matching uid is marked, so duplicate uids are all handled.
			foreach (var log in sessionLogs)
			{
				if (log.uid == uid)
				{
					log.serverReceived = true;
					log.DeleteLog(); // remove this line if you want to keep a copy of saved logs locally.
				}
			}
		}
	}
}
