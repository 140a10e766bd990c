/*
 * Binds the controls of an image editing panel to an ImageResponse, and copies an image file the
 * user picks into the scenario's Images folder. SetupForm fills each control from the response and
 * adds one listener per control, so every edit is written straight back to that object. The browse
 * button calls LoadBrowser, which creates a file browser in open-file mode. The browser's output
 * callback copies each chosen file and puts its name into the name field. Setting that text fires
 * the name field's listener, so imageName is updated through the same path as typing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SkywardRay.FileBrowser;
using EvleNor.Helpers;
using System.IO;

namespace EvleNor
{
	public class ImageForm : MonoBehaviour
	{
		public InputField imageNameInputfield;
		public Button imageFileBrowserButton;
		public InputField imageAuthorInputField;
		public InputField imageDerivativeNotesInputField;
		public InputField imageOriginalURLInputField;
		public InputField imageDelayInputField;
		public Dropdown imageLicenseTypeDropdown;
		public GameObject fileBrowserPrefab;

		private SkywardFileBrowser fileBrowser;
		private string defaultPath = "/";
		private string[] extensions = { ".jpg", ".png", ".jpeg" };

		public void SetupForm( ImageResponse imageResponse )
		{
			// Without a response, a new instance is created, and edits go to an object that only
			// these listeners reference.
			if ( imageResponse == null )
			{
				imageResponse = ScriptableObject.CreateInstance<ImageResponse>();
			}

			imageNameInputfield.text = imageResponse.imageName;

			imageNameInputfield.onValueChanged.AddListener(
				delegate ( string s )
				{
					imageResponse.imageName = imageNameInputfield.text;
				}
			);

			imageFileBrowserButton.onClick.AddListener(
				delegate()
				{
					LoadBrowser();
				}
			);

			imageAuthorInputField.text = imageResponse.authorName;

			imageAuthorInputField.onValueChanged.AddListener(
				delegate ( string s )
				{
					imageResponse.authorName = imageAuthorInputField.text;
				}
			);

			imageOriginalURLInputField.text = imageResponse.originalURL;

			imageOriginalURLInputField.onValueChanged.AddListener(
				delegate ( string s )
				{
					imageResponse.originalURL = imageOriginalURLInputField.text;
				}
			);

			imageDelayInputField.text = imageResponse.delay.ToString();

			imageDelayInputField.onValueChanged.AddListener(
				delegate ( string s )
				{
					float outFloat;
					// Text that fails ValidateAsFloat leaves delay at its last valid value, so the
					// field can show text that differs from what is stored.
					if ( FormValidation.ValidateAsFloat( s, out outFloat ) )
					{
						imageResponse.delay = outFloat;
					}
				}
			);

			imageDerivativeNotesInputField.text = imageResponse.derivativeNotes;

			imageDerivativeNotesInputField.onValueChanged.AddListener(
				delegate ( string s )
				{
					imageResponse.derivativeNotes = imageDerivativeNotesInputField.text;
				}
			);

			// The dropdown index is used directly as the License enum value, so the option order
			// in the dropdown must match the enum order.
			imageLicenseTypeDropdown.value = (int) imageResponse.licenseType;

			imageLicenseTypeDropdown.onValueChanged.AddListener(
				delegate ( int i )
				{
					imageResponse.licenseType = (ImageResponse.License) i;
				}
			);
		}

		public void LoadBrowser()
		{
			// Each click creates a new browser instance from the prefab and keeps only the latest
			// one in fileBrowser.
			fileBrowser = Instantiate( fileBrowserPrefab ).GetComponent<SkywardFileBrowser>();
			fileBrowser.Settings.AllowFolderAsOutput = false;
			fileBrowser.Settings.ShowHiddenFiles = true;
			fileBrowser.Settings.SettingsSaveFileName = "SfbSimPlatSettings"; //We name this so it's unique from VR Bar; two apps each using Skyward File Browser can save separate settings
			OpenFileBrowser( SfbMode.openFile, defaultPath, Output, ClosedWindow, extensions );
		}

		private void OpenFileBrowser( SfbMode mode, string path, System.Action<string[]> outputCallback, System.Action callbackCloseWindow, string[] extensions = null )
		{
			// Every mode other than saveFile falls through to opening a file.
			switch ( mode )
			{
				case SfbMode.saveFile:
					fileBrowser.SaveFile( path, outputCallback, callbackCloseWindow, extensions );
					break;
				default:
					fileBrowser.OpenFile( path, outputCallback, callbackCloseWindow, extensions );
					break;
			}
		}

		private void Output( string[] output )
		{
			// If several files are returned, each is copied, and the name field ends up holding
			// the last one.
			foreach ( var file in output )
			{
				Debug.Log( "File browser output: " + file );
				CopyAndSetImage( file );
			}

		}

		private void CopyAndSetImage( string path )
		{
			// Both '/' and '\' are treated as separators when taking the file name.
			int pos = path.LastIndexOfAny( new[] { '/', '\\' } );
			// For example, "C:\pics\cat.png" gives pos 7 and filename "cat.png". A path with no
			// separator gives pos -1, so the whole string is kept.
			string filename = path.Substring( pos + 1 );

			string newDir = Globals.scenario.fullDirectory + "/Images/";
			if ( !Directory.Exists( newDir ) )
				Directory.CreateDirectory( newDir );

			// The overwrite flag replaces any existing image of the same name in the folder.
			File.Copy( path, newDir + filename, true );

			// Assigning text fires the name field's onValueChanged listener added in SetupForm,
			// which stores the file name in imageName.
			imageNameInputfield.text = filename;
		}

		private void ClosedWindow()
		{
			Debug.Log( "File browser window closed" );
		}
	}
}
