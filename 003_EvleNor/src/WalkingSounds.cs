/*
 * Plays the left or right tile footstep clip at volume 0.15 on the attached AudioSource when
 * asked, skipping the request if a clip is still playing so a step never cuts off the one before
 * it.
 */
using UnityEngine;

public class WalkingSounds : MonoBehaviour
{

	public AudioClip footstepConcreteSoundL;
	public AudioClip footstepFloorboardSoundL;
	public AudioClip footstepTilesSoundL;
	public AudioClip footstepGrassSoundL;
	public AudioClip footstepConcreteSoundR;
	public AudioClip footstepFloorboardSoundR;
	public AudioClip footstepTilesSoundR;
	public AudioClip footstepGrassSoundR;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void playTilesLeft(){
		// A skipped request is dropped, not queued.
		if (!GetComponent<AudioSource>().isPlaying) {
			GetComponent<AudioSource>().clip=footstepTilesSoundL;
			GetComponent<AudioSource>().volume=0.15f;
			GetComponent<AudioSource>().Play();
		}
	}

	public void playTilesRight(){
		if (!GetComponent<AudioSource>().isPlaying) {
			GetComponent<AudioSource>().clip=footstepTilesSoundR;
			GetComponent<AudioSource>().volume=0.15f;
			GetComponent<AudioSource>().Play();
		}
	}
}
