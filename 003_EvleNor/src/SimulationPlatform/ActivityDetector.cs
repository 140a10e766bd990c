/*
 * Logs a signed-in user out after a stretch with no key or touch input, and from time to time
 * sends a keep-alive request whose response can change the allowed inactivity period. All timing
 * uses unscaled time, so pausing or slowing the game does not affect it.
 */
using UnityEngine;
using EvleNor;

namespace SimulationPlatform {
	public class ActivityDetector : MonoBehaviour {
		public const int DefaultMaxInactivitySeconds = 15 * 60;
		/// <summary>
		/// With the default 900 s limit, a keep-alive goes out once 675 s have passed since the
		/// last successful one.
		/// </summary>
		public const float KeepAliveRequestThresholdRatio = 3.0f / 4;

		private int maxInactivitySeconds = DefaultMaxInactivitySeconds; 
		private float lastActive;
		private float lastKeepAliveRequest;
		private bool keepAliveRequestInProgress;

		private void Update() {
			// Count touch input as activity because it might not be detected by GetKey
			bool active = Input.touchCount > 0 || Input.anyKey;
			float timeSinceActive = Time.unscaledTime - lastActive;

			if (active) {
				lastActive = Time.unscaledTime;
			}
			else if (timeSinceActive > maxInactivitySeconds) {
				if (Globals.authenticationInfo != null) {
					Debug.Log($"Logging out due to inactivity period of {timeSinceActive} seconds");
					Globals.sessionManager.Logout(true);
				} 
			}

			// If a user is active, let the server know from time to time by sending a keep alive sequest
			if (Time.unscaledTime - lastKeepAliveRequest > (maxInactivitySeconds * ( KeepAliveRequestThresholdRatio))) {
				// The condition above does not look at the active flag, so this runs on inactive
				// frames too.
				KeepAlive();
			}
		}

		private void KeepAlive() {
			if (keepAliveRequestInProgress) {
				return;
			}

			float msSinceLastKeepAliveRequest = Time.unscaledTime - lastKeepAliveRequest;
			Debug.Log($"Sending keep_alive request. Last keep alive request occurred {msSinceLastKeepAliveRequest} seconds ago");

			var request = new EvleNor.KeepAliveRequest(
				Globals.webserverManager.ApiCallBaseUrl,
				(initialRequest, response) => {
					if (response != null) {
						// Only a non-null response moves the timestamp, so after a failure the
						// next frame past the threshold sends again.
						lastKeepAliveRequest = Time.unscaledTime;
						maxInactivitySeconds = response.max_inactivity_seconds;
					}
					
					keepAliveRequestInProgress = false;
				});

			keepAliveRequestInProgress = true;
			EvleNor.WebserverManager.RunWebRequest(request);
		}
	}
}
