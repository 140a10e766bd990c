/*
 * Samples the frame rate over fixed windows once counting is switched on, shows it on an optional
 * label, and offers once to open the graphics settings when two windows in a row fall below
 * minAcceptedFrameRate. The hasAsked flag is kept in PlayerPrefs, so a shown offer is not repeated
 * in later sessions. A yes answer opens the graphics menu as a submenu of any open menu, or on its
 * own.
 */
using System;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor {
	public class PerformanceTracker : MonoBehaviour {
		public float fps = 100;
		protected float lastPeriodFps = 100;
		private float updateRate = 0.2f;
		public float minAcceptedFrameRate = 15;
		public GraphicsSettingsMenu graphicsSettingsMenu;
		public Text fpsLabel;
		protected bool isCounting = false;

		private int frameCount = 0;
		private float dt = 0.0f;
		private bool hasAsked;

		void Start() {
			hasAsked = PlayerPrefs.GetInt( "hasAsked" ) == 1;

			isCounting = false;
			StartCoroutine( DelayedActions.Void( 7, StartCounting ) );
		}

		void StartCounting() {
			isCounting = true;
		}

		void Update() {
			if( !isCounting ) {
				return;
			}
			frameCount++;
			dt += Time.deltaTime;
			// 1 / updateRate is the window length: with 0.2 that is 5 seconds, e.g. 60 frames over
			// 5.1 s give fps of about 11.8 and leave dt at 0.1 for the next window.
			if( dt > 1.0 / updateRate ) {
				fps = frameCount / dt;
				frameCount = 0;
				dt -= 1.0f / updateRate;
				if( fpsLabel != null )
					fpsLabel.text = fps.ToString( "N0" );

				if( hasAsked == false &&
					graphicsSettingsMenu != null &&
					fps < minAcceptedFrameRate &&
					lastPeriodFps < minAcceptedFrameRate ) {
					AskAboutPerformanceSettings();
				}
				lastPeriodFps = fps;
			}
		}

		protected void AskAboutPerformanceSettings() {
			PlayerPrefs.SetInt( "hasAsked", 1 );
			hasAsked = true;

			if( graphicsSettingsMenu != null ) {
				Menu.OpenConfirmBox( "ConfirmBox/Poor Performance Title", "ConfirmBox/Poor Performance Message",
					"ConfirmBox/Yes Label", "ConfirmBox/No Label", openGraphicsSettingsMenu, () => { } );
			}
		}

		void openGraphicsSettingsMenu() {
			if( Menu.currentlyOpen != null ) {
				Menu.currentlyOpen.openSubMenu( "GraphicsSettingsMenu" );
			} else {
				if( graphicsSettingsMenu != null ) {
					graphicsSettingsMenu.open( true );
				}
			}
		}
	}
}
