// Stand-in for the FCG city-generator plug-in's DayNight script (global namespace, as its callers use it).
using UnityEngine;

public class DayNight : MonoBehaviour
{
	public bool isNight;

	public void ChangeMaterial()
	{
	}
}
