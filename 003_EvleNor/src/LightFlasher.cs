/*
 * Every timeBetweenFlashes seconds toggles lights: either one light at a time, cycling through the
 * array, or all of them together.
 */
using UnityEngine;

public class LightFlasher : MonoBehaviour
{
	public bool alternates = true;
	public Light[] lights;
	public float timeBetweenFlashes = 0.1f;
	float timeLastFlash;
	int lastFlashed;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
		if (timeBetweenFlashes + timeLastFlash <= Time.time) {
			

			if (alternates)
			{
				lights[lastFlashed].enabled=!lights[lastFlashed].enabled;
				lastFlashed++;
				// Wraps the index, so with 3 lights the toggles go 0, 1, 2, 0.
				if (lastFlashed==lights.Length)
				{
					lastFlashed=0;
				}
			}
			else{
				foreach (Light l in lights){
					l.enabled=!l.enabled;
				}
			}
			timeLastFlash = Time.time;
		}
	}
}
