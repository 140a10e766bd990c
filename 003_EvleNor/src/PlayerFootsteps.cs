/*
 * Plays alternating left and right tile footstep clips on the attached AudioSource while any of W,
 * A, S or D is held, spaced at least timeBetweenSteps apart, and stops a footstep clip when one of
 * those keys is released.
 */
using UnityEngine;

public class PlayerFootsteps : MonoBehaviour
{

	public AudioClip footstepConcreteSoundL;
	public AudioClip footstepConcreteSoundR;
	public AudioClip footstepFloorboardSoundL;
	public AudioClip footstepFloorboardSoundR;
	public AudioClip footstepTilesSoundL;
	public AudioClip footstepTilesSoundR;
	public AudioClip footstepGrassSoundL;
	public AudioClip footstepGrassSoundR;
	public float footstepConcreteVolume = 0.15f;
	public float footstepFloorboardVolume = 0.15f;
	public float footstepTilesVolume = 0.15f;
	public float footstepGrassVolume = 0.15f;

	public float timeBetweenSteps=0.5f;

	float lastStep = 0;
	int stepCount = 0;


	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKey("w") || Input.GetKey("s") || Input.GetKey("a") || Input.GetKey("d"))
		{
			// A step waits both for the previous clip to finish and for the interval to pass, so a
			// clip longer than the interval sets the pace.
			if (!GetComponent<AudioSource>().isPlaying && lastStep + timeBetweenSteps < Time.time){
				// Even counts play the left clip, odd counts the right.
				if(stepCount%2==0){
					GetComponent<AudioSource>().clip = footstepTilesSoundL;
				}else{
					GetComponent<AudioSource>().clip = footstepTilesSoundR;
				}
				GetComponent<AudioSource>().volume = footstepTilesVolume;
				GetComponent<AudioSource>().Play();
				stepCount++;
				lastStep = Time.time;
				if(stepCount>1000){
					stepCount=0;
				}
			}

		}
		
		
		// Stop sound
		if (Input.GetKeyUp("w") || Input.GetKeyUp("s") || Input.GetKeyUp("a") || Input.GetKeyUp("d")){
			if (GetComponent<AudioSource>().isPlaying){
				// Stops only the footstep clips, leaving any other clip on the source playing.
				if(GetComponent<AudioSource>().clip==footstepTilesSoundL || GetComponent<AudioSource>().clip==footstepTilesSoundR){
					GetComponent<AudioSource>().Stop();
				}
			}
		}
	}
}
