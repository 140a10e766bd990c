using System.Collections;
using UnityEngine;

/// <summary>
/// A script that hides a Prefab if the Main Camera enters within the Bounds of this transform's object's collider.
/// </summary>
public class HidePrefabWithinBounds : MonoBehaviour
{
	// Debug -------------------------------------------------------------------- //
	//#region

	private float checkFrequency = 0.1f;
	#region
	#endregion

	// Variables ---------------------------------------------------------------- //
	//#region

	// The Prefab to hide.
	public GameObject prefabToHide;

	// The Collider bounds that when entered will hide the Prefab.
	public Collider colliderBounds;

	// The Main Camera in the scene.
	public Camera mainCamera;

	// The Coroutine reference.
	private Coroutine coroutine;

	//#endregion

	// Methods ------------------------------------------------------------------ //
	//#region

	// Runs when the script is loaded (even if disabled).
	protected void Awake()
	{
		// If no prefab has been specified, assume this transform's object.
		if (prefabToHide == null)
			prefabToHide = gameObject;

		// If no collider has been specified, use a collider to this script's transform's object.
		if (colliderBounds == null)
			colliderBounds = GetComponent<Collider>();

		// Falls back to a collider on a child when this object has none.
		if (colliderBounds == null)
			colliderBounds = GetComponentInChildren<Collider>();

		// If no camera has been specified, assume the Main Camera.
		if (mainCamera == null)
			mainCamera = Camera.main;
	}

	// Runs when the script is enabled.
	private void OnEnable()
	{
		// Guard so enabling twice never runs two checking loops.
		if (coroutine == null)
			coroutine = StartCoroutine(CheckBounds());
	}

	// Runs when the script is disabled.
	private void OnDisable()
	{
		if (coroutine != null)
			StopCoroutine(coroutine);

		// Cleared so the next OnEnable starts a fresh coroutine.
		coroutine = null;
	}

	// Coroutine to hide the prefab if the Main Camera position is within the Collider Bounds.
	IEnumerator CheckBounds()
	{
		while (isActiveAndEnabled)
		{
			// The first check happens after one interval. Visibility can lag camera movement by up
			// to checkFrequency seconds.
			yield return new WaitForSeconds(checkFrequency);

			// If there's no Main Camera, try to assume it again.
			if (mainCamera == null)
				mainCamera = Camera.main;

			// If there is a Main Camera.
			if (mainCamera != null)
			{
				// If the Main Camera is within the Collider Bounds, hide the Prefab.
				if (colliderBounds.bounds.Contains(mainCamera.transform.position))
					SetPrefabVisible(false);

				// Otherwise, show the Prefab.
				else
					SetPrefabVisible(true);
			}
		}

		yield return null;
	}

	// Shows or hides the Prefab; renderers are toggled when deactivating it would stop this script.
	private void SetPrefabVisible(bool visible)
	{
		if (transform.IsChildOf(prefabToHide.transform))
		{
			foreach (Renderer r in prefabToHide.GetComponentsInChildren<Renderer>(true))
				r.enabled = visible;
		}
		else
			prefabToHide.SetActive(visible);
	}

	//#endregion
}
