/*
 * emit schedules a start emitWait seconds ahead; Update then enables emission, renderer and audio,
 * and stopEmit ends emission after emitTime seconds.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour
{

	public bool emitting;
	public float emitWait;
	/// <summary>
	/// float.MaxValue means nothing is scheduled, since Time.time never reaches it.
	/// </summary>
	float emitStart=float.MaxValue;
	public float emitTime = 1.0f;
	public bool stopRendererAtFinish;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!emitting && Time.time>=emitStart) {
			emitting = true;
			if ((bool)GetComponent<ParticleSystem>()){GetComponent<ParticleSystem>().enableEmission = true;}
			GetComponent<Renderer>().enabled=true;
			if (GetComponent<AudioSource>()!=null && !GetComponent<AudioSource>().isPlaying){
				GetComponent<AudioSource>().Play();
			}
		}

		// With emitWait 0.5 and emitTime 1, emit at t=2 starts at 2.5 and stops once t passes 3.5.
		if (emitting && Time.time > emitStart + emitTime) {
			stopEmit();
		}

	}

	public void emit(){
		emitStart = Time.time+emitWait;
	}

	public void stopEmit(){
		emitStart = float.MaxValue;
		emitting = false;
		if ((bool)GetComponent<ParticleSystem>()){GetComponent<ParticleSystem>().enableEmission = false;}
		if (stopRendererAtFinish){
			GetComponent<Renderer>().enabled=false;
		}
	}
}
