using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;

namespace EvleNor
{
	/// <summary>
	/// The Main NPC Form scripts in EvleNor represent the base form inputs for a Scripted NPC,
	/// otherwise known as a `Conversationalist`. This covers:
	/// - the NPC's unique ID, 
	/// - Friendly Name, 
	/// - 3D Avatar/Character, 
	/// - Spawn Location, 
	/// - Examination Text (what they say when you `examine` them)
	/// Included in the prefab (or appended as a child to the prefab) is a number of panels, each hookedup with the above fields
	/// </summary>
	public class MainNPCForm : MonoBehaviour
	{
		public InputField npcIdField;
		public InputField npcNameField;
		public Dropdown npcClassDropdown;
		public Dropdown npcAvatarDropdown;
		public Dropdown npcSpawnPointDropdown;
		public Dropdown npcVoiceDropdown;
		public Toggle npcSpawnAtLoadToggle;
		public InputField npcExamineField;
		/// <summary>
		/// The NPC being edited; the voice listener and the new mood and interaction entries read
		/// it.
		/// </summary>
		public static Conversationalist current;
		public NPCsDropdown npcDropdown;
		/// <summary>
		/// A shared voice cache for all forms; null means the list has not been fetched yet.
		/// </summary>
		public static Voice[] _voices = null;
		public static Dictionary<string, AudioClip> sampleVoiceClips = new Dictionary<string, AudioClip>();
		public GameObject npcBedAssignedGO;
		public GameObject npcExamineGO;
		/// <summary>
		/// True while SetupForm runs, so voice samples are not played when the form first selects
		/// the saved voice.
		/// </summary>
		static bool setupPhase = false;

		/// <summary>
		/// Basic check to see whether or not all the critical fields are present on awake. If any are missing, it throws an error.
		/// </summary>
		private void Awake()
		{
			if ( !this.npcIdField || !this.npcNameField
				|| !this.npcClassDropdown || !this.npcAvatarDropdown || !this.npcSpawnPointDropdown
				|| !this.npcSpawnAtLoadToggle || !this.npcExamineField
				|| !this.npcVoiceDropdown )
			{
				Debug.LogError( "MainNPCForm::Awake::One or more of the required fields is not set. You must do this in the mainNPCForm prefab using the inspector." );
			}
		}

		/// <summary>
		/// Retrieves the list of possible voices from the api and caches them in memory. If the request is not yet completed,
		/// the dropdown is returned as it is and filled once the voices arrive.
		/// Following requests (after the first) are fetched from cache and return immediately.
		/// </summary>
		/// <returns>The dropdown, built from cached voices when available.</returns>
		public static Dropdown SetupVoicesList( Dropdown npcVoiceDropdown )
		{
			// if the voices list is null we don't have any cached results.
			if ( _voices == null )
			{
                // Handlers are added on every call made before the first reply arrives; the null
                // check keeps only the first reply, and only that handler's dropdown is filled.
                GCTextToSpeech.Instance.GetVoicesSuccessEvent += ( r, p ) =>
                {
                    if ( MainNPCForm._voices == null )
                    {
                        MainNPCForm._voices = r.voices;
                        npcVoiceDropdown = _BuildVoicesDropdown( npcVoiceDropdown );
                    }
                };

				// populate _voices and build complete the dropdown function
				GetVoicesRequest request = new GetVoicesRequest()
				{
					languageCode = ""
				};

				GCTextToSpeech.Instance.GetVoices( request ); // the voice request is async
			}
			else
			{
				// if the results _are_ cached, we can immediately proceed to the build the dropdown out of it
				npcVoiceDropdown = _BuildVoicesDropdown( npcVoiceDropdown );
			}

            return npcVoiceDropdown;
        }

        /// <summary>
        /// Sets up the form by adding listeners and populating fields.
        /// </summary>
        /// <param name="npc"></param>
        public virtual void SetupForm( Conversationalist npc )
		{
            MainNPCForm.setupPhase = true;
            current = npc;

			// Voice Actors are populated asynchronously and might be null in some cases. The build the dropdown function handles this.
			this.npcVoiceDropdown = MainNPCForm.SetupVoicesList( this.npcVoiceDropdown );

            npcBedAssignedGO.SetActive( false ); // Assigned Bed is temporally deactivated
            npcExamineGO.SetActive( true ); // Examine NPC is activated

			// Trying to set the original voice in the drop down
			if ( current.gcVoice != null && this.npcVoiceDropdown.options.Count > 0 )
			{
				int ddIdx = this.npcVoiceDropdown.options.FindIndex( x => x.text == current.gcVoice.name );

				if ( ddIdx != -1 )
				{
					this.npcVoiceDropdown.value = ddIdx;
				}
				else
				{
					// The voice from the npc config is an invalid one. We add it to the list and mark it as selected.
					this.npcVoiceDropdown.options.Add( new Dropdown.OptionData( current.gcVoice.name ) );
					this.npcVoiceDropdown.value = this.npcVoiceDropdown.options.FindIndex( x => x.text == current.gcVoice.name );
				}
			}

            npcIdField.text = npc.id;

            npcIdField.onEndEdit.AddListener(
                delegate ( string s )
                {
                    // the Conversationalist keeps two copies of the NPC ID, one in the NPC hash (allConversationalists)
                    //    and one in the NPC itself.  We need to update both copies and the NPC list.
                    npc.ChangeNpcId( s );
                    npc.id = s;
                    npc.npcID = s;
                    if ( npcDropdown != null )
                    {
                        // Disabling and re-enabling the NPC dropdown rebuilds its list, so the
                        // renamed ID can be found.
                        npcDropdown.enabled = false;
                        npcDropdown.enabled = true;
                        npcDropdown.dropdown.value = npcDropdown.dropdown.options.FindIndex( x => x.text == npc.npcID );
                    }
                }
            );

            npcNameField.text = npc.objectName;

            npcNameField.onEndEdit.AddListener(
                delegate ( string s )
                {
                    // The NPC is unloaded and indexed again so that lookups by name use the new
                    // name.
                    npc.Unload();
                    npc.objectName = s;
                    npc.name = s;
                    npc.StartCoroutine(npc.Index());
                    // Add throws if the ID is already present; this relies on Unload having
                    // removed the entry.
                    Conversationalist.allConversationalists.Add( npc.npcID, npc );
                }
            );

            npcClassDropdown.value = npcClassDropdown.options.FindIndex( x => x.text == npc.classType );
            npcClassDropdown.RefreshShownValue();

            npcClassDropdown.onValueChanged.AddListener( ( i ) => SetNpcClass( npc, i ) );

            // Applied once here so that telephone NPCs start with their controls locked.
            SetNpcClass( npc, npcClassDropdown.value );

            npcAvatarDropdown.ClearOptions();

            var options = new List<Dropdown.OptionData>();

			foreach ( GameObject gameObject in Globals.spawnManager.getAvailableNPCs().ToList() )
			{
				Dropdown.OptionData option = new Dropdown.OptionData();
				InteractiveNPC iNPC = gameObject.GetComponent<InteractiveNPC>();

                if ( iNPC != null )
                {
                    option.image = iNPC.profilePicture;
                }

				option.text = gameObject.name;
				// Player avatars are left out so they cannot be picked as an NPC look.
				if (!gameObject.name.Contains("PlayerAvatar"))	//spawn manager is a holder for both NPC and Player avatar prefabs
					npcAvatarDropdown.options.Add( option );
			}

            npcAvatarDropdown.onValueChanged.AddListener(
                ( i ) =>
                {
                    npc.avatar = npcAvatarDropdown.options[i].text;
                }
            );

            npcAvatarDropdown.value = npcAvatarDropdown.options.FindIndex( x => x.text == npc.avatar );
            if ( npc.avatar == "" )
            {
                Debug.LogError( "Building NPC avatar dropdown - trying to find [" + npc.avatar + "] which doesn't exist" );
            }
            npcAvatarDropdown.RefreshShownValue();

            npcSpawnPointDropdown.ClearOptions();

            // playerSkipped is never set to true, so every player spawn point is left out.
            bool playerSkipped = false;

            foreach ( SpawnPoint sp in SpawnManager.allSpawnPoints )
            {
                if ( playerSkipped || !sp.isPlayer )
                {
                    var option = new Dropdown.OptionData();
                    if ( sp.name.IndexOf( " Spawn Point" ) != -1 )
                    {
                        // Example: "Lobby Spawn Point" becomes "Lobby", which is the text saved in
                        // npc.spawnPoint.
                        option.text = sp.name.Substring( 0, sp.name.IndexOf( " Spawn Point" ) );
                    }
                    else
                    {
                        option.text = sp.name;
                    }
                    options.Add( option );
                }
            }
            npcSpawnPointDropdown.AddOptions( options );

            npcSpawnPointDropdown.value = npcSpawnPointDropdown.options.FindIndex( x => x.text == npc.spawnPoint );
            npcSpawnPointDropdown.RefreshShownValue();

            npcSpawnPointDropdown.onValueChanged.AddListener(
                ( i ) =>
                {
                    npc.spawnPoint = npcSpawnPointDropdown.options[i].text;
                }
            );

            npcSpawnAtLoadToggle.isOn = npc.spawnOnLoad;

            npcSpawnAtLoadToggle.onValueChanged.AddListener(
                ( b ) =>
                {
                    npc.spawnOnLoad = b;
                }
            );

            npcExamineField.text = npc.examineText;

            npcExamineField.onEndEdit.AddListener(
                delegate ( string s )
                {
                    npc.examineText = s;
                }
            );

            if ( (current != null) && (current.gcVoice != null) )
			{
				this.npcVoiceDropdown.value = this.npcVoiceDropdown.options.FindIndex( x => x.text == current.gcVoice.name );
			}
			else
			{
				this.npcVoiceDropdown.value = 0;
			}

			this.npcVoiceDropdown.onValueChanged.AddListener(
				( i ) =>
				{
					Voice oldGCVoice = current.gcVoice;

					// the drop down has voice names as its options; we look up the matching voice to save it in the NPC config.
					current.gcVoice = MainNPCForm._voices.ToList().Find( item => item.name.Contains( this.npcVoiceDropdown.options[i].text ) );

                    // If we are in the setup phase, let's not play the voice samples the moment the voice dropdown is set up with the NPC's voice
                    if ( MainNPCForm.setupPhase == false )
                    {
                        AudioClip sampleVoiceClip = null;
                        if ( MainNPCForm.sampleVoiceClips.ContainsKey( this.npcVoiceDropdown.options[i].text ) )
                        {
                            sampleVoiceClip = MainNPCForm.sampleVoiceClips[this.npcVoiceDropdown.options[i].text];
                        }
                        if ( sampleVoiceClip != null )
                        {
                            AudioSource.PlayClipAtPoint( sampleVoiceClip, Camera.main.transform.position );
                        }
                    }

					// If Voice Actor is changed, then dirty all the voice lines for this NPC~
					if ( oldGCVoice != null && current.gcVoice != null && oldGCVoice.name != current.gcVoice.name )
					{
						// go through all responses
						foreach ( Response response in Response.allResponses )
						{
							// find all speeches from this npc
							foreach ( var currentSpeech in response.speeches )
							{
								if ( currentSpeech.npcid == current.npcID )
								{
									// dirty all the speech lines.
									foreach ( var sLine in currentSpeech.speechLines )
									{
                                        sLine.isChanged = true;
                                    }
								}
							}
						}
					}
				}
			);

            // Cleared only when SetupForm finishes; if the voice list arrives later, no sample
            // plays because the listeners are removed during the rebuild.
            MainNPCForm.setupPhase = false; // setup done; no longer in setup phase
		}

        /// <summary>
        /// Sets the type of NPC.
        /// </summary>
        /// <param name="npc"></param>
        /// <param name="i"></param>
        protected virtual void SetNpcClass( Conversationalist npc, int i )
		{
			string old = npc.classType;
			npc.classType = this.npcClassDropdown.options[i].text;

			// Any class name containing "telephone" forces the telephone avatar and spawn point
			// and locks those controls.
			if ( npc.classType.Contains( "telephone" ) )
			{
				// telephone only NPC
				npc.avatar = "telephone";
				npc.spawnPoint = "telephone";

				this.npcAvatarDropdown.interactable = false;
				this.npcSpawnPointDropdown.interactable = false;
				this.npcSpawnAtLoadToggle.interactable = false;
			}
			else
			{
				this.npcAvatarDropdown.interactable = true;
				this.npcSpawnPointDropdown.interactable = true;
				this.npcSpawnAtLoadToggle.interactable = true;
			}
		}

		/// <summary>
		/// Fills up the parameter npcVoiceDropdown with the static cached _voices.
		/// Also loads the sample audio files.
		/// </summary>
		/// <param name="npcVoiceDropdown"></param>
		/// <returns></returns>
		public static Dropdown _BuildVoicesDropdown( Dropdown npcVoiceDropdown )
		{
			// The list is rebuilt only when the counts differ; a list with the same count but
			// different names is not rebuilt.
			if ( _voices.Length != npcVoiceDropdown.options.Count )
			{
				var options = new List<string>();

				MainNPCForm.sampleVoiceClips.Clear();

				for ( int i = 0; i < _voices.Length; i++ )
				{
					options.Add( _voices[i].name );
					// Returns null when there is no sample for this voice; null entries are
					// stored, and nothing is played for them.
					AudioClip sampleVoice = Resources.Load<AudioClip>( "VoiceSamples/" + _voices[i].name );
					if ( !MainNPCForm.sampleVoiceClips.ContainsKey( _voices[i].name ) )
					{
                        MainNPCForm.sampleVoiceClips.Add( _voices[i].name, sampleVoice );
                    }
				}

                // Let's first capture what is currently selected on the Voice Actor dropdown, so we can reset it
                //     once the dropdown is reloaded with the full actor list
                string currentlySelectedOption = "";
                if ( npcVoiceDropdown.options.Count > 0 )
                {
                    currentlySelectedOption = npcVoiceDropdown.options[npcVoiceDropdown.value].text;
                }

				npcVoiceDropdown.ClearOptions();
				npcVoiceDropdown.AddOptions( options );
                // An empty event is swapped in before restoring the selection so that sample playback
                // and the change marking do not fire; the original event object is assigned back
                // afterwards.
                Dropdown.DropdownEvent tempOnValueChanged = npcVoiceDropdown.onValueChanged;
                npcVoiceDropdown.onValueChanged = new Dropdown.DropdownEvent();  // This is key to stop onValueChange events from triggering on initialization

                if ( currentlySelectedOption != "" )
                {
                    npcVoiceDropdown.value = npcVoiceDropdown.options.FindIndex( x => x.text == currentlySelectedOption );
                }
                npcVoiceDropdown.onValueChanged = tempOnValueChanged;
            }

			return npcVoiceDropdown;
		}
    }
}
