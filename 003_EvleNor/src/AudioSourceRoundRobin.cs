/*
 * Replaces any AudioSources on this object with numAudioSources fresh non-looping 2D sources and
 * plays clips through them in turn, so a new clip can start while earlier ones still play.
 */
using UnityEngine;

public class AudioSourceRoundRobin : MonoBehaviour
{
	public int numAudioSources = 8;
	public AudioSource[] roundRobin;
	protected int currentSource;
		
	protected void Awake()
	{
		while (gameObject.GetComponent<AudioSource>()!= null) {
			DestroyImmediate (gameObject.GetComponent<AudioSource>());
		}

		roundRobin = new AudioSource[numAudioSources];

		for (int a =0; a<numAudioSources; a++) {
			roundRobin[a]=gameObject.AddComponent<AudioSource>();
			roundRobin[a].loop=false;
			roundRobin[a].spatialBlend=0.0f;
		}
	}

	public void PlayClip (AudioClip c, float volume){
		if (currentSource<roundRobin.Length) {
			roundRobin[currentSource].clip=c;
			roundRobin[currentSource].volume = volume;
			roundRobin[currentSource].Play();
			currentSource++;
		}
		
		// Wraps back to the first source: with 8 sources the ninth call reuses source 0.
		if (currentSource>=numAudioSources) {
			currentSource=0;
		}
	}
}
