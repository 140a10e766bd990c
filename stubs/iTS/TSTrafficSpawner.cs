// Stand-in for the iTS traffic plug-in's TSTrafficSpawner (global namespace, as its callers use it).
using UnityEngine;

public class TSTrafficSpawner : MonoBehaviour
{
	public static TSTrafficSpawner mainInstance;
	public int totalAmountOfCars;
	public int amount;

	void Awake()
	{
		mainInstance = this;
	}
}
