// Stand-in for the FrostweepGames Google Cloud text-to-speech plug-in (remote speech synthesis; no service here).
using System;

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
	public class GCTextToSpeech
	{
		static GCTextToSpeech instance;
		public static GCTextToSpeech Instance => instance ??= new GCTextToSpeech();

		public event Action<GetVoicesResponse, long> GetVoicesSuccessEvent;
		public event Action<PostSynthesizeResponse, long> SynthesizeSuccessEvent;
		public event Action<string, long> SynthesizeFailedEvent;

		public void GetVoices(GetVoicesRequest request)
		{
			GetVoicesSuccessEvent?.Invoke(new GetVoicesResponse { voices = new Voice[0] }, 0);
		}

		public void Synthesize(string content, VoiceConfig voice)
		{
			SynthesizeFailedEvent?.Invoke("No speech synthesis service here", 0);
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
