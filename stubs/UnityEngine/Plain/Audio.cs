// Stand-in for the engine's audio (Unity): sources, clips, listener and mixers keep what is set; nothing sounds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

		/// <summary>
		/// Any name is accepted and reported as success, whereas Unity returns false for a
		/// parameter the mixer does not expose.
		/// </summary>
		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
		public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
		public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath)).ToArray();
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixerGroup(AudioMixer audioMixer, string name)
		{
			this.audioMixer = audioMixer;
			this.name = name;
			audioMixer?.groups.Add(this);
		}

		public AudioMixer audioMixer { get; }
	}
}

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float[] data = new float[0];

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

		public bool LoadAudioData() => true;

		public bool SetData(float[] source, int offsetSamples)
		{
			Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
			return true;
		}

		public bool GetData(float[] target, int offsetSamples)
		{
			Array.Copy(data, offsetSamples * channels, target, 0, Math.Min(target.Length, data.Length - offsetSamples * channels));
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		/// <summary>
		/// Once played, a source counts as playing until Stop, because no clip ever ends here; in
		/// Unity a clip that does not loop stops at its end.
		/// </summary>
		public bool isPlaying => playing && clip != null && isActiveAndEnabled;

		public void Play() => playing = true;
		public void PlayDelayed(float delay) => playing = true;
		public void Stop() => playing = false;
		public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
