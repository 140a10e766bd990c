using UnityEngine;

public class ParticleGroupController : MonoBehaviour
{
	public ParticleController[] particles;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Every controller is scheduled at the same moment, and each applies its own emitWait.
	/// </summary>
	public void playAll(){
		foreach (ParticleController pc in particles) {
			pc.emit();
		}

	}
}
