// Stand-in for the FrostweepGames Google Cloud text-to-speech plug-in (remote speech synthesis; no service here):
// it offers one voice per gender and answers each synthesis with silent mp3 audio whose length follows the text.
using System;
using System.Linq;

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
	public class GCTextToSpeech
	{
		static GCTextToSpeech instance;
		public static GCTextToSpeech Instance => instance ??= new GCTextToSpeech();

		public event Action<GetVoicesResponse, long> GetVoicesSuccessEvent;
		public event Action<PostSynthesizeResponse, long> SynthesizeSuccessEvent;
		public event Action<string, long> SynthesizeFailedEvent;

		// One voice per gender, for the asked language (en-AU when none is asked).
		public void GetVoices(GetVoicesRequest request)
		{
			var language = string.IsNullOrEmpty(request.languageCode) ? "en-AU" : request.languageCode;
			var genders = new[] { Enumerators.SsmlVoiceGender.FEMALE, Enumerators.SsmlVoiceGender.MALE, Enumerators.SsmlVoiceGender.NEUTRAL };
			var voices = genders.Select((g, i) => new Voice { name = language + "-Wavenet-" + (char)('A' + i), ssmlGender = g, naturalSampleRateHertz = 24000, languageCodes = new[] { language } });
			GetVoicesSuccessEvent?.Invoke(new GetVoicesResponse { voices = voices.ToArray() }, 0);
		}

		// Silence as mp3 (MPEG-1 layer III, 32 kbit/s, 44.1 kHz, mono): frames of a header and zeroed
		// side information and data, 1152 samples each; about 15 characters of text a second.
		public void Synthesize(string content, VoiceConfig voice)
		{
			if (string.IsNullOrWhiteSpace(content))
			{
				SynthesizeFailedEvent?.Invoke("There is no text to speak", 400);
				return;
			}
			double seconds = 0.5 + content.Length / 15.0;
			int frames = (int)Math.Ceiling(seconds * 44100 / 1152), frameLength = 144 * 32000 / 44100;
			var audio = new byte[frames * frameLength];
			for (int f = 0; f < frames; f++)
				new byte[] { 0xFF, 0xFB, 0x10, 0xC0 }.CopyTo(audio, f * frameLength);
			SynthesizeSuccessEvent?.Invoke(new PostSynthesizeResponse { audioContent = Convert.ToBase64String(audio) }, 0);
		}
	}

	public class Voice
	{
		public string[] languageCodes;
		public string name;
		public Enumerators.SsmlVoiceGender ssmlGender;
		public int naturalSampleRateHertz;
	}

	public class VoiceConfig
	{
		public string languageCode;
		public string name;
		public Enumerators.SsmlVoiceGender gender;
	}

	public class GetVoicesRequest
	{
		public string languageCode;
	}

	public class GetVoicesResponse
	{
		public Voice[] voices;
	}

	public class PostSynthesizeResponse
	{
		public string audioContent;
	}
}

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators
{
	public enum SsmlVoiceGender
	{
		SSML_VOICE_GENDER_UNSPECIFIED,
		MALE,
		FEMALE,
		NEUTRAL,
		NONE
	}
}
