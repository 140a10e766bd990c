// Stand-in for the SkywardRay.FileBrowser plug-in (in-game file dialog; no dialog here, so every dialog is cancelled).
using System;
using UnityEngine;

namespace SkywardRay.FileBrowser
{
	public enum SfbMode
	{
		openFile,
		saveFile
	}

	public class SfbSettings
	{
		public bool AllowFolderAsOutput;
		public bool ShowHiddenFiles;
		public string SettingsSaveFileName;
	}

	public class SkywardFileBrowser : MonoBehaviour
	{
		public SfbSettings Settings = new SfbSettings();

		public void OpenFile(string path, Action<string[]> onOutput, Action onClose, string[] extensions = null)
		{
			onClose?.Invoke();
		}

		public void SaveFile(string path, Action<string[]> onOutput, Action onClose, string[] extensions = null)
		{
			onClose?.Invoke();
		}
	}
}
