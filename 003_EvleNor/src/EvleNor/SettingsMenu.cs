using EvleNor;
using UnityEngine;

namespace EvleNor {
	/// <summary>
	/// Settings menu.  Sits as a subclass of the Menu class.
	/// </summary>
	public class SettingsMenu : Menu {
		/// <summary>
		/// Start this instance.
		/// We're overriding the default Start function here to make sure preferences are loaded when appropriate.
		/// </summary>
		protected override void Start()
		{
			// base.Start is not called, so OnInit is the only work done at startup.
			OnInit();
		}

		/// <summary>
		/// Called when the menu is started
		/// </summary>
		public virtual void OnInit() {//load settings from session manager
			// This logs an error when a subclass reaches the base version, which means it did not
			// override OnInit.
			if (GetType() != typeof(SettingsMenu)) { //if we're not this base class, it means an overridden version hasn't been added, we should trigger an error
				Debug.LogError("SettingsMenu::OnInit:: The OnInit method must be overriden by any class which extends SettingsMenu. This method should not be called here.");
			}
		}

		public override void close(bool playSound = true, bool immediately = false) {
			base.close(playSound, immediately);
			// Preferences are written on every close, after the base close has run.
			Save();
		}

		/// <summary>
		/// This method should save the settings back to player preferences.
		/// This should be overriden by anything which extends it.
		/// </summary>
		public virtual void Save ()	{
			if (GetType() != typeof(SettingsMenu)) { //if we're not this base class, it means an overridden version hasn't been added, we should trigger an error
				Debug.LogError("SettingsMenu::Save:: The Save method must be overriden by any class which extends SettingsMenu. This method should not be called here.");
			}
		}
	}
}
