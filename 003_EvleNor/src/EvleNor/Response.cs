/*
 * Holds one scripted reaction in a scenario dialog. LoadFromXml fills it from a response element,
 * ToXml writes it back out, and Fire carries it out in the scene. Fire hands speeches to
 * registered conversationalists, walks or teleports the player and NPCs, plays music, runs
 * interactions, starts fades and closes the dialog, and it repeats these on every call. Spawns,
 * score, mood and vitals changes, and ending or switching the scenario, run only on the first
 * Fire, guarded by used. Subclasses add behaviour through LoadSpecific and FireSpecific, and
 * LoadFromXml must run before Fire or ToXml because both read the dependency and score objects it
 * creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using I2.Loc;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using EvleNor.Helpers;
using UnityEngine.Playables;

namespace EvleNor{

  public class Response : MonoBehaviour {
    /// <summary>
    /// Every Response passed through LoadFromXml is appended here as the last step of loading, so
    /// loading the same element twice lists two components.
    /// </summary>
    public static List<Response> allResponses = new List<Response>();     
    public string id = "IDX";
    /// <summary>
    /// Becomes true at the end of the first Fire; Fire checks it only for the spawns and for the
    /// one-time block of score, moods, vitals and scenario changes.
    /// </summary>
    public bool used = false;
    public Expression dependency;
    public List<Speech> speeches = new List<Speech>();
    public List<string> eventCodes = new List<string>();
    public List<WalkerDestination> destinations = new List<WalkerDestination>();
    public string music = "";
    public List<InteractEvent> interactions = new List<InteractEvent>();
    public List<MoodModifier> moods = new List<MoodModifier>();
    public List<SpawnEvent> spawns = new List<SpawnEvent>();
    public List<VitalsModifier> vitalsModifiers = new List<VitalsModifier>();
    public ImageResponse imageResponse;
    /// <summary>
    /// Zero means no follow-up scenario. Above zero, the first Fire starts the scenario's delayed
    /// end with five seconds and passes this id to ScoreCardMenu.
    /// </summary>
    public int loadScenarioID = 0;
    public AnimationOverrider animations;
    public Score score;
    /// <summary>
    /// Above zero, each Fire starts FadeInThenOut; fadeOutDelay is the wait before the fade to
    /// black, and this is the time until the fade back in.
    /// </summary>
    public float fadeOutTime = 0;
    public float fadeOutDelay = 0;

    /// <summary>
    /// Children come out in a fixed order: dependency, loadScenarioID, music and both fade times,
    /// then score, animations and image when set, then one element per event code, destination,
    /// speech, interaction, mood, vitals change and spawn. Numbers use the invariant culture, so
    /// loadScenarioID 3 becomes "3" and a fadeOutTime of 1.5 becomes "1.50" with a dot on every
    /// locale.
    /// </summary>
    public XmlNode ToXml(XmlHelper xmlOut) {
      XmlNode response = xmlOut.CreateElement("response");
      xmlOut.AddAttribute(response, "id", this.id);            
      XmlNode d = this.dependency.ToXml(xmlOut);
      response.AppendChild(d);
      XmlNode n = xmlOut.CreateSimpleNode("loadScenarioID", this.loadScenarioID.ToString("f0", CultureInfo.InvariantCulture));
      response.AppendChild(n);
      XmlNode a = xmlOut.CreateSimpleNode("music", this.music);
      response.AppendChild(a);
      XmlNode f = xmlOut.CreateSimpleNode("fadeOutTime", this.fadeOutTime.ToString("f2", CultureInfo.InvariantCulture));
      response.AppendChild(f);
      XmlNode d2 = xmlOut.CreateSimpleNode("fadeOutDelay", this.fadeOutDelay.ToString("f2", CultureInfo.InvariantCulture));
      response.AppendChild(d2);
      if (this.score != null) {
        response.AppendChild(this.score.ToXml(xmlOut));
      }
      if (animations != null) {
        response.AppendChild(this.animations.ToXml(xmlOut));
      }
      if (this.imageResponse != null) {
        response.AppendChild(this.imageResponse.ToXml(xmlOut));
      }
      foreach (string code in this.eventCodes)
        response.AppendChild(xmlOut.CreateSimpleNode("event", code));

      foreach (WalkerDestination destination in this.destinations)
        response.AppendChild(destination.ToXml(xmlOut)); //<destination npc_id = "aiden" location="PhysicianOffice/Marker2">
      foreach (Speech speech in this.speeches)
        response.AppendChild(speech.ToXml(xmlOut));
      foreach (InteractEvent interactEvent in this.interactions)
        response.AppendChild(interactEvent.ToXml(xmlOut));//<interact_event npc_id="aiden" interaction="point_right_hand" time="2" />
      foreach (MoodModifier moodModifier in this.moods)
        response.AppendChild(moodModifier.ToXml(xmlOut)); //<mood npc_id="aiden" energy="0.25" stress="-0.25" />
      foreach (VitalsModifier vm in this.vitalsModifiers)
        response.AppendChild(vm.ToXml(xmlOut));
      foreach (SpawnEvent spawnEvent in this.spawns)
        response.AppendChild(spawnEvent.ToXml(xmlOut));
      return response;
    }

    /// <summary>
    /// context labels the score event; with an empty context the score is never recorded, even on
    /// the first call.
    /// </summary>
    public virtual void Fire(string context) {
      if (!this.used) {
        // Spawns go first, before any speech looks up its NPC, and only on the first Fire.
        foreach (SpawnEvent se in this.spawns) {
          se.Spawn();
        }
      }

      //We don't need control over the order of these actions so put them first because event waiters listen for "[npc].stopped.speaking" to continue the scenario

      if (this.speeches != null && this.speeches.Count > 0) {
        foreach (Speech speech in this.speeches) {
          Conversationalist convo = null;
          // Each speech finds its NPC by exact npcid, and a missing NPC logs an error and skips
          // only that speech. The speech coroutine runs on the scenario manager, not this
          // component, so its lifetime follows that object.
          if (Conversationalist.allConversationalists.ContainsKey(speech.npcid)) {
            convo = Conversationalist.allConversationalists[speech.npcid];
          }
          if (convo != null) {
            Globals.scenarioManager.StartCoroutine(convo.FireSpeech(speech));
          }
          else {
            Debug.LogError("DialogMenu:: Couldn't display dialog response for " + this.gameObject.name + " with npcid [" + speech.npcid + "]. NPC hasn't spawned!");
          }
        }
      }

      if (animations != null)
        animations.UpdateAnimationState();

      // Each destination is handled on its own: the id "player" in any letter case moves the
      // avatar, and any other id is looked up among the conversationalists.
      if (this.destinations != null && this.destinations.Count > 0) {
        foreach (WalkerDestination destination in this.destinations) {
          // A "nowhere" destination sends no walk instruction; the rest of Fire and later
          // destinations in the list still run.
          if (destination.destination.ToLower().Equals("nowhere")) {
            continue;
          }
          else {
            if (destination.npcid.ToLower().Equals("player")) {
              if (Globals.playerManager.avatar != null) {
                // Teleports ignore the control setting and the dialog; only walks are gated below.
                if (destination.teleport == true) {
                  StartCoroutine(
                    Teleport(
                      destination.delay,
                      Globals.playerManager.avatar,
                      destination
                    )
                  );
                }
                else {
                  // With gamer controls on, a player walk runs only when the destination is
                  // forced; otherwise it is dropped with a log. A walk that does start also closes
                  // an open dialog.
                  if (!ControlSettingsMenu.gamerControls || destination.forced == true) {
                    StartCoroutine(Globals.playerManager.SetDestination(destination));
                    DialogMenu dialog = Globals.MenuGameObject.GetComponent<DialogMenu>();
                    if (dialog != null) {
                      if (dialog.isOpen) {
                        dialog.close();
                      }
                    }
                  }
                  else {
                    SPDebug.Log(this, "Trying to force the player to move somewhere?");
                  }
                }
              }
              else {
                SPDebug.Log(this, "No playerManager.avatar set?");
              }
            }
            else {
              //--new dialog destination NPC script--
              Conversationalist npc = null;
              if (Conversationalist.allConversationalists.ContainsKey(destination.npcid)) {
                npc = Conversationalist.allConversationalists[destination.npcid];
              }

              if (npc != null) {
                if (destination.teleport == true) {
                  StartCoroutine(
                    Teleport(
                      destination.delay,
                      npc.gameObject,
                      destination
                    )
                  );
                }
                else {
                  // NPCs walk or teleport whatever the control setting; an unknown npcid is logged
                  // and only that destination is skipped.
                  StartCoroutine(npc.SetDestination(destination));
                }
              }
              else {
                Debug.Log("DialogMenu::Destination::Couldn't send walk instruction. No npc found by id " + destination.npcid);
              }
            }
          }
        }
      } // Walking to destination

      // Music is requested on every Fire with a non-empty track name, not only the first.
      if (music != null && music != "")
        Globals.musicPlayer.Play(music);

      
      if (this.interactions != null && this.interactions.Count > 0) {
        foreach (InteractEvent interactEvent in this.interactions)
          interactEvent.Fire();
      }

      if (fadeOutTime > 0)
        StartCoroutine(FadeInThenOut(fadeOutTime, fadeOutDelay));


      // The "close_dialog" code closes an open dialog on every Fire, after the actions above have
      // started.
      if (eventCodes.Contains("close_dialog")) {
        DialogMenu dialog = Globals.MenuGameObject.GetComponent<DialogMenu>();
        if (dialog != null) {
          if (dialog.isOpen) {
            dialog.close();
          }
        }
      }

      if (!this.used) {
        // A score is recorded only when its rationale and the context are both non-empty.
        if (this.score.rationale != "" && context != "") {
          Globals.scenario.AddScoreEvent(this.score, context);
        }

        foreach (MoodModifier moodModifier in this.moods)
          moodModifier.Apply();
        foreach (VitalsModifier vm in this.vitalsModifiers)
          vm.Apply();

        //Call the following at the end to be sure everything that needs to happen has at least started before the scenario ends.

        if (eventCodes.Contains("end_scenario") || this.loadScenarioID > 0) {
          // The end waits five seconds; ScoreCardMenu.loadScenarioID is set in the same frame,
          // before that delay runs out.
          StartCoroutine(Globals.scenario.DelayedEndScenario(5f));
        } // DelayedEndScenario

        if (this.loadScenarioID > 0) {
          ScoreCardMenu.loadScenarioID = this.loadScenarioID;
        }
      }

      //Move any class specific behaviors to this method.
      FireSpecific();
      // used flips after FireSpecific, so an override still sees false during the first Fire.
      this.used = true;
    }

    /// <summary>
    /// Overrides that skip base lose the image step. After LoadFromXml imageResponse is always
    /// non-null, so this base version fires it every time.
    /// </summary>
    public virtual void FireSpecific() {
      if (imageResponse != null) {
        imageResponse.Fire();
      }
    }

    /// <summary>
    /// Waits delay seconds, fades to black only for the player avatar, and waits 0.75 s. It then
    /// snaps position and rotation to the waypoint, resets mouse-look facing, and waits 0.75 s more
    /// before fading back in. With delay 2 the move happens at 2.75 s and the fade-in starts at 3.5
    /// s. NPCs move at the same moment without any fade, and a missing waypoint leaves the object
    /// where it was.
    /// </summary>
    protected IEnumerator Teleport(float delay, GameObject go, WalkerDestination destination) {
      yield return new WaitForSeconds(delay);
      if (go.Equals(Globals.playerManager.avatar)) {
        //Fade to black outside viewing area
        Globals.fader.StartFader(true);
      }
      yield return new WaitForSeconds(.75f);
      GameObject waypoint = destination.GetWaypoint();
      if (waypoint != null) {
        go.transform.position = waypoint.transform.position;
        go.transform.rotation = waypoint.transform.rotation;
        DisableableMouseLook.ResetFacing();
      }
      else {
        Debug.LogError("Response::Teleport::Could not find waypoint '" + (destination)?.ToString() + "'");
      }
      
      yield return new WaitForSeconds(.75f);
      if (go.Equals(Globals.playerManager.avatar)) {
        //Fade back in
        Globals.fader.StartFader(false);
      }
    }

    public Response() {
      
    }

    /// <summary>
    /// Reads the id attribute and child elements, and passes npc_id to the speech, interaction and
    /// destination loaders. npc must be non-null when the node has an animations element, because
    /// the AnimationOverrider is added to the NPC's GameObject.
    /// </summary>
    public void LoadFromXml(Conversationalist npc, System.Xml.XmlNode node, string npc_id = null) {
      this.id = XmlHelper.CheckAndSetString(node, "@id", false);
      this.speeches = Speech.LoadFromXml(node.SelectNodes("speech"), npc_id);

      // Image response, dependency and score are created even when their elements are absent, so
      // Fire and ToXml find them set.
      this.imageResponse = ScriptableObject.CreateInstance<ImageResponse>();
      this.imageResponse.LoadFromXml(node.SelectSingleNode("image"));

      XmlNodeList eventCodes = node.SelectNodes("event");
      this.eventCodes = new List<string>();
      if (eventCodes != null) {
        // Each event element adds its inner text, so an empty element adds an empty code.
        foreach (XmlNode node2 in eventCodes) {
          if (node2 != null) {
            if (node2.InnerText != null) {
              this.eventCodes.Add(node2.InnerText);
            }
          }
        }
      }
      this.interactions = InteractEvent.LoadFromXml(node.SelectNodes("interact_event"), npc_id);

      this.destinations = WalkerDestination.LoadFromXml(npc, node.SelectNodes("destination"), npc_id);

      XmlNode animations_node = node.SelectSingleNode("animations");
      if (animations_node != null) {
        animations = npc.gameObject.AddComponent<AnimationOverrider>();
        animations.LoadFromXml(animations_node, "xmlLoaded");
      }

      this.music = XmlHelper.CheckAndSetString(node, "music", true);
      this.fadeOutTime = XmlHelper.CheckAndSetFloat(node, "fadeOutTime", true);
      this.fadeOutDelay = XmlHelper.CheckAndSetFloat(node, "fadeOutDelay", true);
      this.loadScenarioID = XmlHelper.CheckAndSetInt(node, "loadScenarioID", true);

      string dependencies = XmlHelper.CheckAndSetString(node, "dependencies", true);
      this.dependency = ScriptableObject.CreateInstance<Expression>();
      this.dependency.CreateExpression(dependencies);  

      this.score = ScriptableObject.CreateInstance<Score>();
      this.score.LoadFromXml(node.SelectSingleNode("score"));

      this.spawns = SpawnEvent.LoadFromXml(node.SelectNodes("spawn"));
      this.moods = MoodModifier.LoadFromXml(node.SelectNodes("mood"));
      this.vitalsModifiers = VitalsModifier.LoadFromXml(node.SelectNodes("vital"));
      LoadSpecific(node);
      allResponses.Add(this);
    }

    protected virtual void LoadSpecific(XmlNode node) {      
    }

    /// <summary>
    /// Creates one Response component per node and returns them in node order. Each goes on the
    /// NPC's GameObject, or on the shared managers object when npc is null. Progress is logged only
    /// when an NPC is given.
    /// </summary>
    public static List<Response> LoadFromXml(Conversationalist npc, System.Xml.XmlNodeList xmlNodeList, string npc_id = null) {
      List<Response> responses = new List<Response>();
      if (npc != null && xmlNodeList != null) {
        Debug.Log("Response::LoadFromXml::Loading Responses for " + npc.id + ". There are " + xmlNodeList.Count + " to load.");
      }
      int responseCount = 0;
      foreach (System.Xml.XmlNode node in xmlNodeList) {
        Response response;
        
        //Responses are likely to be added to the NPCs that use them, but if not they will be added to the managers object
        if (npc != null) {
          response = npc.gameObject.AddComponent<Response>();
        }
        else {
          response = Globals.managersGameObject.AddComponent<Response>();
        }
        
        response.LoadFromXml(npc, node, npc_id);
        responses.Add(response);
        responseCount++;
        if (npc != null && xmlNodeList != null) {
          Debug.Log("Response::LoadFromXml::" + npc.id + " loaded " + response.id + ". Loaded " + responseCount + " so far.");
        }
      }
      return responses;
    }

    /// <summary>
    /// Renames by exact, case-sensitive match in speeches, destinations, moods, spawns and
    /// interactions; entries naming other NPCs are left unchanged.
    /// </summary>
    public virtual void ChangeNpcID(string oldNpcID, string newNpcID)
    {
      foreach (Speech speech in speeches)
      {
        if (speech.npcid == oldNpcID)
        {
          speech.npcid = newNpcID;
        }
      }
      foreach (WalkerDestination walkerDestination in destinations)
      {
        if (walkerDestination.npcid == oldNpcID)
        {
          walkerDestination.npcid = newNpcID;
        }
      }
      foreach (MoodModifier moodModifier in moods)
      {
        if (moodModifier.npcid == oldNpcID)
        {
          moodModifier.npcid = newNpcID;
        }
      }
      foreach (SpawnEvent spawnEvent in spawns)
      {
        if (spawnEvent.npcid == oldNpcID)
        {
          spawnEvent.npcid = newNpcID;
        }
      }
      foreach (InteractEvent interactEvent in interactions)
      {
        if (interactEvent.npcid == oldNpcID)
        {
          interactEvent.npcid = newNpcID;
        }
      }
    }

    //Sometimes a fade needs to be delayed until the fadingAsset can load. 
    //Some fades should hold for a time and others fade in and hold.
    public IEnumerator FadeInThenOut(float time, float delay) {
      // With fadeOutDelay 1 and fadeOutTime 3, the fade to black starts at 1 s and the fade back
      // in at 4 s.
      yield return new WaitForSeconds(this.fadeOutDelay);
      Globals.fader.StartFader(true, 8f);
      yield return new WaitForSeconds(this.fadeOutTime);
      Globals.fader.StartFader(false, 8f);
    }
  }
}
