// Stand-in for the CrazyMinnow.SALSA lip-sync plug-in's Salsa and Eyes components.
using UnityEngine;

namespace CrazyMinnow.SALSA
{
	public class Salsa : MonoBehaviour
	{
		public AudioSource audioSrc;
		public bool useExternalAnalysis;
	}

	public class Eyes : MonoBehaviour
	{
		public bool headRandom = true;
		public bool headEnabled = true;
	}
}
