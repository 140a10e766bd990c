// Stand-in for the Enviro sky plug-in's EnviroSkyMgr (global namespace, as its callers use it; draws no sky).
using UnityEngine;

public class EnviroSkyMgr : MonoBehaviour
{
	public static EnviroSkyMgr instance;
	public GameObject Player;
	public Camera PlayerCamera;

	void Awake()
	{
		instance = this;
	}

	public void AssignAndStart(GameObject player, Camera cam)
	{
		Player = player;
		PlayerCamera = cam;
	}
}
