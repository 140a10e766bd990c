/*
 * Loops two walk clips on the attached Animation and sets one up as a layer-10 blend limited to
 * mixingTransform's hierarchy, enabled according to isEnabled; playZombieNoise sometimes plays the
 * attached AudioSource.
 */
using UnityEngine;

public class AnimateStart : MonoBehaviour {

	public Transform mixingTransform;
	public bool isEnabled = false;
	AnimationState  mixAnimation;

	// Use this for initialization
	void Start()  {
		// Set the walk animations to loop
		GetComponent<Animation>()["FREE__injured_walk"].wrapMode = WrapMode.Loop;
		GetComponent<Animation>()["Walking Past Store"].wrapMode = WrapMode.Loop;

		mixAnimation = GetComponent<Animation>()["Walking Past Store"];
		
		mixAnimation.weight=1.0f;
		mixAnimation.layer = 10;
		mixAnimation.blendMode = AnimationBlendMode.Blend;
		mixAnimation.AddMixingTransform(mixingTransform);
		mixAnimation.enabled=isEnabled;
	}


	// Update is called once per frame
	void Update ()
	{

	}

	public void startAnimations()
	{
	
	}

	public void playZombieNoise()
	{
		float randNo = Random.value;
		// Random.value lies in [0,1], so about one call in three plays the sound.
		if (randNo<0.33) {
			GetComponent<AudioSource>().Play();
		}
	}
}
