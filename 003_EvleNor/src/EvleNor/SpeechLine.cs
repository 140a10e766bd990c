/*
 * Holds one line of NPC dialogue and keeps its text, its saved XML form and its spoken mp3 in
 * step. LoadFromXml fills the line from a scenario file, may queue a translation, loads any
 * existing clip from the scenario's Audio folder and attaches an AnimationOverrider to the NPC.
 * GenerateAudio sends the text for speech synthesis and, on success, writes and reloads a new
 * clip. As a ScriptableObject, it runs every coroutine on Globals.scenarioManager.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using UnityEngine.Networking;
using System.Collections.Generic;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;
using Enumerators = FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators;
using System;
using I2.Loc;
using EvleNor.Helpers;

namespace EvleNor
{
	/// <summary>
	/// Data for a single speech line.
	/// </summary>
	public class SpeechLine : ScriptableObject, ICloneable
	{
		/// <summary>
		/// Every loaded or added line is added here and never removed. DeleteClip checks this list for other
		/// lines sharing the same clip.
		/// </summary>
		public static List<SpeechLine> allSpeechLines = new List<SpeechLine>();
		public Speech speech; // Parent speech field
		public string text				= "";
		public string lookAt			= "";
		public string clip				= ""; // Name of mp3-file
		/// <summary>
		/// Starts true so a new line gets audio generated; it is cleared only after a clip is
		/// synthesized, and set again by translation or cloning.
		/// </summary>
		public bool isChanged			= true; // Keep track of changes for tts audio generation
		public float duration;
		public AudioClip voice;
		public AnimationOverrider animations;

		static float timeStarted;

		public void LoadFromXml(Speech speech, XmlNode node)
		{
		    this.speech = speech;
			text		= XmlHelper.CheckAndSetString(node, "text", true);
			lookAt		= XmlHelper.CheckAndSetString(node, "@lookAt", true);
			isChanged	= XmlHelper.CheckAndSetBool(node, "@isChanged", true);
			duration		= XmlHelper.CheckAndSetFloat(node, "@duration", true);

			// The translation arrives later through OnTranslationReadyText, which replaces text
			// and marks the line changed, so a clip loaded below can be out of date until
			// GenerateAudio runs.
			if (Globals.scenario.requiresTranslation) {
				Globals.scenarioManager.StartCoroutine (GoogleTranslateBuffer.MakeRequest (text, OnTranslationReadyText));
			}

			clip		= XmlHelper.CheckAndSetString(node, "clip", true);
			if (clip != "") {
				LoadVoice (clip);
			}

			XmlNode animNode = node.SelectSingleNode("animations");

			// Both branches add a new AnimationOverrider to the NPC's game object on each call;
			// only with an animations node is it filled from XML.
			if( animNode != null )
			{
				if (this.speech != null && this.speech.GetNPC() != null) {
					animations = this.speech.GetNPC().gameObject.AddComponent<AnimationOverrider> ();
					animations.LoadFromXml( animNode , "xmlLoaded");
				}
			}else{
				if (this.speech.GetNPC() != null) {
					animations = this.speech.GetNPC().gameObject.AddComponent<AnimationOverrider>();
				} else {
					Debug.Log ("SpeechLine.LoadFromXml::No NPC by that name could be found, so couldn't add an animation overrider.");
				}
			}
			allSpeechLines.Add (this);
		}

		public void LoadVoice(string filename){

			// Only the file name is URL-escaped; the path is read as a local file URI and decoded
			// from mp3 data in FinishLoadVoice.
			string path = Globals.scenario.fullDirectory + "/Audio/" + UnityWebRequest.EscapeURL(filename);

            UnityWebRequest www = UnityWebRequest.Get("file:///" + path);

            Globals.scenarioManager.StartCoroutine( DownloadHelper.WaitForRequest(www, FinishLoadVoice));
		}

		protected void FinishLoadVoice(UnityWebRequest file)
		{
			voice = NAudioPlayer.FromMp3Data(file.downloadHandler.data);
			voice.LoadAudioData();
		}

		public void DeleteClip(){
			if (!string.IsNullOrEmpty (clip) && File.Exists (Globals.scenario.fullDirectory + "/Audio/" + clip)) {
				// The flag stays true only when no other registered line references the same clip,
				// so a file shared by several lines survives.
				bool hasDuplicate = true; // if there exists a duplicate audio asset, then don't delete
				foreach (SpeechLine line in SpeechLine.allSpeechLines) {
					if (this != line && line.clip == clip) {
						hasDuplicate = false;
					}
				}
				if (hasDuplicate) {
					File.Delete (Globals.scenario.fullDirectory + "/Audio/" + clip);
					Debug.Log ("Deleted " + clip);
				}
			}
		}

		void OnTranslationReadyText(string translated, string error) {
			if (error == null && !string.IsNullOrEmpty(translated)) {
				// Full-width question mark, comma and exclamation mark become ASCII followed by a
				// space; RequestCompleted is called whatever the outcome.
				translated = translated.Replace ("？", "? ");
				translated = translated.Replace ("，", ", ");
				translated = translated.Replace ("！", "! ");
				text = translated;
				isChanged = true;
			}
			else if (error != null) {
				Debug.LogError ("SpeechLine::OnTranslationReadyText::" + error);
			}
			GoogleTranslateBuffer.RequestCompleted();
		}

		public XmlNode ToXml(XmlHelper xmlOut)
		{
			XmlNode line			= xmlOut.CreateElement("line");

			xmlOut.AddAttribute(line, "lookAt", lookAt);
			xmlOut.AddAttribute(line, "isChanged", isChanged.ToString());
			// Invariant "f2" keeps a dot separator and two decimals, e.g. 2.5 is written as
			// "2.50".
			xmlOut.AddAttribute(line, "duration", duration.ToString("f2", System.Globalization.CultureInfo.InvariantCulture));

			line.AppendChild(xmlOut.CreateSimpleNode("text", text));
			line.AppendChild(xmlOut.CreateSimpleNode("clip", clip));
			if (animations != null) {
				line.AppendChild(animations.ToXml(xmlOut));
			}

			return line;
		}

		public override int GetHashCode()
		{
			return text.GetHashCode();
		}

		public object Clone()
		{
			SpeechLine newSpeechLine = ScriptableObject.CreateInstance<SpeechLine>();
			// The copy is marked changed and has no speech or loaded voice, so speech must be
			// assigned before GenerateAudio, which reads speech.GetNPC().
			newSpeechLine.animations = animations != null ? animations.Clone() as AnimationOverrider : null;
			newSpeechLine.clip = clip.Clone() as string;
			newSpeechLine.duration = duration;
			newSpeechLine.text = text.Clone() as string;
			newSpeechLine.lookAt = lookAt.Clone() as string;
			newSpeechLine.isChanged = true;
			return newSpeechLine;
		}

		public void GenerateAudio(bool forced = false)
		{
			// Runs when the text changed, no clip is loaded, or forced; the local voice below is
			// the NPC's synthesis voice, not the AudioClip field.
			if (isChanged || voice == null || forced)
			{
				string text_to_speak	= text;
				Voice voice = speech.GetNPC ().gcVoice;

				DeleteClip();
				Debug.Log ("Deleted " + Globals.scenario.fullDirectory + "/Audio/" + clip + ". Fetching new audio for: " + text_to_speak);

				// A missing voice is only logged; the request is still started.
				if (voice.ssmlGender == Enumerators.SsmlVoiceGender.NONE) {
					Debug.Log ("SpeechLine::GenerateAudio::Could not generate voice line because no google voice has been set for " + speech.GetNPC().npcID);
				}

				Globals.scenarioManager.StartCoroutine(
						GoogleSpeechDownloader.MakeRequest ( voice, text_to_speak, _SynthesizeSuccessEvent, _SynthesizeFailureEvent )
						);
			}
			else
			{
				Debug.Log("SpeechLine::GenerateAudio::Content hasn't changed. Skipping.");
			}
		}

        void _SynthesizeSuccessEvent(PostSynthesizeResponse response, long vRamBytes)
        {
						// The clip name is the NPC id plus the text's hash, e.g. npcid "nurse" and
						// hash 42 give "nurse_42.mp3".
						string newClip = speech.npcid + "_" + text.GetHashCode ().ToString () + ".mp3";
						GoogleSpeechDownloader.WriteVoiceData (
								response, 
								Globals.scenario.fullDirectory + "/Audio/", 
								newClip
						);
						this.clip = newClip;
						LoadVoice (newClip);

						// Clearing the flag makes later GenerateAudio calls skip unless forced or
						// no voice is loaded.
						isChanged = false;
						GoogleSpeechDownloader.RequestCompleted ();
        }

        void _SynthesizeFailureEvent(string response, long vRamBytes)
        {
            Menu.DisplayErrorMessage("Failed to download voice line [" + response + "]. \n[" + text + "]");
						// Failure still signals completion to GoogleSpeechDownloader, as the
						// success path does.
						GoogleSpeechDownloader.RequestCompleted ();
        }
	}
}
