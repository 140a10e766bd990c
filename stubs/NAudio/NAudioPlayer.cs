// Stand-in for the NAudio-based mp3 loader NAudioPlayer (global namespace; decodes nothing here).
using UnityEngine;

public static class NAudioPlayer
{
	public static bool isConverting;

	public static AudioClip FromMp3Data(byte[] data)
	{
		return AudioClip.Create("mp3 (" + data.Length + " bytes)", 0, 1, 44100, false);
	}
}
