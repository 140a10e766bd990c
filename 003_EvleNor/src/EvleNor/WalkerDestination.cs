/*
 * Describes one walk order for an NPC: who walks, where to, how fast, after what delay and what to
 * face on arrival. The target is given either by name or by explicit coordinates. LoadFromXml
 * builds instances from destination nodes with defaults and range clamps. ToXml writes them back
 * as attributes, with floats at three decimals in the invariant culture. At run time, GetTarget,
 * GetWaypoint and GetFacingObject resolve the stored names against the player avatar, registered
 * conversationalists, interactive objects and scene objects. Being ScriptableObjects, instances
 * are made with CreateInstance and copied through Clone.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using I2.Loc;
using EvleNor;
using EvleNor.Helpers;

/*
 * Class to store destination details - the walkto menu will populate WalkerDestinations and set these on the player.
 * Note that it also has a delay and a trigger - this is so that a trigger can be set in a conversation which will delay and then start the walk. 
 */
namespace EvleNor
{	
	public class WalkerDestination: ScriptableObject, System.ICloneable
	{
		/// <summary>
		/// Empty by default. LoadFromXml fills it from the node, from the owning npc, or through
		/// the %%npcid%% substitution.
		/// </summary>
		public string npcid = "";

		/// <summary>
		/// Holds "player"; "custom" or empty for the stored coordinates; a conversationalist id; or
		/// a scene name that gets " Waypoint" appended when looked up. IsValid rejects only an
		/// empty string and "nowhere".
		/// </summary>
		public string destination;
		public float speed = 0.98f;
		public float delay = 1.0f;
		public string lookAt = "";
		public float destX;
		public float destY;
		public float destZ;

		/// <summary>
		/// LoadFromXml clamps nearbyRange to at least 1 and targetRange to at least 0.5.
		/// SetParameters stores whatever values it is given.
		/// </summary>
		public float nearbyRange = 2;
		public float targetRange = 1.2f;
		public bool forced;
		public bool teleport;

		public string faceObjectOnArrival = "";
		public bool facePlayerOnArrival;
		public bool closeDialog;

		/// <summary>
		/// Returns this so it can be chained onto CreateInstance. When facePlayerOnArrival is set
		/// and no face object is given, faceObjectOnArrival becomes "player", which GetFacingObject
		/// resolves to the avatar.
		/// </summary>
		public WalkerDestination SetParameters(string npcid, string destination, float speed, float delay, bool forced, bool teleport, string lookAt, float nearbyRange, float targetRange, bool facePlayerOnArrival, bool closeDialog, string faceObjectOnArrival, float destX, float destY, float destZ)
		{
			this.npcid                = npcid;
			this.destination          = destination;
			this.speed                = speed;
			this.delay                = delay;
			this.forced               = forced;
			this.teleport             = teleport;
			this.lookAt               = lookAt;
			this.nearbyRange          = nearbyRange;
			this.targetRange          = targetRange;
			this.facePlayerOnArrival  = facePlayerOnArrival;
			this.faceObjectOnArrival  = faceObjectOnArrival;

			this.destX                = destX;
			this.destY                = destY;
			this.destZ                = destZ;
			
			if (facePlayerOnArrival && string.IsNullOrEmpty(faceObjectOnArrival))
				this.faceObjectOnArrival = "player";

			this.closeDialog		  = closeDialog;

			return this;
		}

		/// <summary>
		/// Builds one destination per node, in node order. The npc argument supplies the walker
		/// when a node has no npcid. npc_id replaces a literal %%npcid%% placeholder.
		/// </summary>
		public static List<WalkerDestination> LoadFromXml(Conversationalist npc, XmlNodeList nodes, string npc_id = null)
		{
			var retVal = new List<WalkerDestination>();
			
			foreach (XmlNode xmlNode in nodes)
			{
				string destinationNPC          = XmlHelper.CheckAndSetString(xmlNode, "@npcid", true);
				// A missing npcid falls back to the npc's own id. With no npc, the error is logged
				// and the empty id is kept.
				if (destinationNPC == "")
				{
					if (npc != null) destinationNPC = npc.npcID;
					else Debug.LogError("WalkerDestination::LoadFromXml::No npcid given to <destination> tag, and cannot make any assumptions. " + xmlNode);
				}

				// This runs after the fallback above, so the placeholder is replaced only when
				// npc_id is given; otherwise it stays as literal text.
				if(npc_id != null) {
					if(destinationNPC == "%%npcid%%")
						destinationNPC = npc_id;
				}
				// The destination is named by the node's inner text, not by an attribute.
				string destination             = xmlNode.InnerText;

				var destX                      = XmlHelper.CheckAndSetFloat(xmlNode, "@destX", true);
				var destY                      = XmlHelper.CheckAndSetFloat(xmlNode, "@destY", true);
				var destZ                      = XmlHelper.CheckAndSetFloat(xmlNode, "@destZ", true);

				var teleport                   = XmlHelper.CheckAndSetBool(xmlNode, "@teleport", true, false);
				var forced                     = XmlHelper.CheckAndSetBool(xmlNode, "@forced", true, false);

				float delay                    =  XmlHelper.CheckAndSetFloat(xmlNode, "@delay", true);
				float speed                   = XmlHelper.CheckAndSetFloat(xmlNode, "@speed", true);
				// A zero speed is replaced by 0.98, the same default the field has.
				if (speed == 0) speed = 0.98f;

				float nearbyRange             = XmlHelper.CheckAndSetFloat(xmlNode, "@nearbyRange", true);
				// Ranges are clamped from below: a nearbyRange of 0.4 becomes 1 and a targetRange
				// of 0.2 becomes 0.5. Larger values pass through unchanged.
				if (nearbyRange < 1) nearbyRange = 1;
				float targetRange             = XmlHelper.CheckAndSetFloat(xmlNode, "@targetRange", true);
				if (targetRange < 0.5f) targetRange = 0.5f;
				string lookAt                 = XmlHelper.CheckAndSetString(xmlNode, "@lookAt", true);

				bool  facePlayer              = XmlHelper.CheckAndSetBool(xmlNode, "@facePlayer", true, false);
				string faceObject             = XmlHelper.CheckAndSetString(xmlNode, "@faceObject", true);

				// closeDialog defaults to true here, while teleport, forced and facePlayer default
				// to false.
				bool closeDialog              = XmlHelper.CheckAndSetBool(xmlNode, "@closeDialog", true, true);

				retVal.Add(ScriptableObject.CreateInstance<WalkerDestination>().SetParameters(destinationNPC, destination, speed, delay, forced, teleport, lookAt, nearbyRange, targetRange, facePlayer, closeDialog, faceObject, destX, destY, destZ));
			}
			return retVal;
		}


		/// <summary>
		/// Floats are written with "f3" in the invariant culture, so 1.2 becomes "1.200" with a dot
		/// whatever the machine's locale. Bools use ToString and give "True" or "False".
		/// </summary>
		public XmlNode ToXml(XmlHelper xmlOut)
		{
			XmlNode node_walkerDestination = xmlOut.CreateSimpleNode("destination", destination);
			xmlOut.AddAttribute(node_walkerDestination, "destX", destX.ToString("f3",CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(node_walkerDestination, "destY", destY.ToString("f3",CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(node_walkerDestination, "destZ", destZ.ToString("f3",CultureInfo.InvariantCulture));

			xmlOut.AddAttribute(node_walkerDestination, "npcid", npcid);
			xmlOut.AddAttribute(node_walkerDestination, "targetRange", targetRange.ToString("f3",CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(node_walkerDestination, "nearbyRange", nearbyRange.ToString("f3",CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(node_walkerDestination, "speed", speed.ToString("f3",CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(node_walkerDestination, "forced", forced.ToString());
			xmlOut.AddAttribute(node_walkerDestination, "teleport", teleport.ToString());
			xmlOut.AddAttribute(node_walkerDestination, "delay", delay.ToString("f3",CultureInfo.InvariantCulture));
			xmlOut.AddAttribute(node_walkerDestination, "lookAt", lookAt);
			xmlOut.AddAttribute(node_walkerDestination, "facePlayerOnArrival", facePlayerOnArrival.ToString());
			xmlOut.AddAttribute(node_walkerDestination, "faceObject", faceObjectOnArrival);
			xmlOut.AddAttribute(node_walkerDestination, "closeDialog", closeDialog.ToString());

			return node_walkerDestination;
		}

		/*
		 * make a new game object to fire the the gizmo towards
		 * 
		 */
		public GameObject GetWaypoint()
		{
			// Looks in this order: "player" gives the avatar; empty or "custom" builds a new
			// GameObject at the stored coordinates on every call; a known conversationalist id
			// gives that NPC. Otherwise it searches the scene for destination plus " Waypoint",
			// which yields null when nothing has that name.
			GameObject gizmoTarget = null;
			if (destination == "player")
				gizmoTarget = Globals.playerManager.avatar;
			else if (string.IsNullOrEmpty(destination) || (destination == "custom"))
			{
				gizmoTarget = new GameObject("custom destination Waypoint");
				gizmoTarget.transform.position = new Vector3(destX,destY,destZ);
			}
			else if (Conversationalist.allConversationalists.ContainsKey(destination))
				gizmoTarget = Conversationalist.allConversationalists[destination].gameObject;
			else
				gizmoTarget = GameObject.Find(destination + " Waypoint");

			return gizmoTarget;

		}
		
		/*
		 * Gets the object which must be faced on arrival, which could be provided either as an id (e.g. npcid)
		 * or as the name of an object.
		 */
		public Transform GetFacingObject()
		{
			// Looks in this order: "player", a conversationalist id, the first object registered
			// under that id in the interactive object index, then any scene object by name. When
			// nothing matches, the miss is logged and shown as an error, and null is returned.
			Transform objectTransform = null;
			if (faceObjectOnArrival == "player")
				objectTransform = Globals.playerManager.avatar.transform;
			else if (Conversationalist.allConversationalists.ContainsKey(faceObjectOnArrival))
				objectTransform = Conversationalist.allConversationalists[faceObjectOnArrival].transform;
			else if (InteractiveObject.interactiveObjectIndex.ContainsKey(faceObjectOnArrival))
				objectTransform = InteractiveObject.interactiveObjectIndex[faceObjectOnArrival][0].transform;
			else
			{
				GameObject fObject = GameObject.Find(faceObjectOnArrival);
				if (fObject != null)
					objectTransform = fObject.transform;
				else
				{
					Debug.Log("WalkerDestination::GetFacingObject::Couldn't find an object called '" + faceObjectOnArrival + "'");
					Menu.DisplayErrorMessage(npcid + " tried to face '" + faceObjectOnArrival + "' but it doesn't exist.", "Error");
				}
			}
			return objectTransform;
		}

		public bool IsValid()
		{
			// Only an empty string and "nowhere" fail this check.
			return (destination != "") && (destination != "nowhere");
		}

		/*
		 * Convenience methods
		 * 
		 */
		public static WalkerDestination CreateDefaultInstance()
		{
			// ScriptableObjects must be created through CreateInstance rather than new. The result
			// carries the field defaults, for example speed 0.98 and delay 1.
			return ScriptableObject.CreateInstance<WalkerDestination>();
		}
		
		public void SetXYZ(float x, float y, float z)
		{
			destination = "custom";	// ensures that it doesn't try to match an object
			destX = x; 
			destY = y; 
			destZ = z;
		}

		public Transform GetTarget()
		{
			// Unlike GetWaypoint, this also treats whitespace-only names as coordinates. Each call
			// creates a new GameObject named after the coordinates, such as "WalkerDestination
			// Target 1,0,2".
			if (string.IsNullOrWhiteSpace(destination) || destination == "custom")
			{
				// The nested initializer sets position on the new object's existing transform; it
				// does not assign a new transform.
				return new GameObject("WalkerDestination Target " + destX.ToString() + "," + destY.ToString() + "," + destZ.ToString())
				{
					transform =
					{
						position = new Vector3(destX,destY,destZ)
					}
				}.transform;
			} 
			// Named targets go through GetWaypoint, and null comes back when it finds nothing.
			GameObject objTarget = GetWaypoint();
			if (objTarget != null)
			{
				return objTarget.transform;
			}
			return null;
		}


		public string ToString()
		{
			// Returns only the destination name.
			return destination;
		}
		
		
		/*
		 * Clone - needs custom implementation as its a scriptable object
		 */
		public object Clone()
		{
			// Copies every field of this class into a new instance made with CreateInstance. The
			// string fields are copied through Clone, so destination, lookAt and
			// faceObjectOnArrival must not be null.
			WalkerDestination clone = ScriptableObject.CreateInstance<WalkerDestination>();
			clone.delay = this.delay;
			clone.destination	= this.destination.Clone () as string;
			clone.forced		= this.forced;
			clone.npcid			= this.npcid;
			clone.speed			= this.speed;
			clone.teleport		= this.teleport;
			clone.closeDialog	= this.closeDialog;
			clone.destX			= this.destX;
			clone.destY			= this.destY;
			clone.destZ			= this.destZ;
			clone.lookAt = lookAt.Clone() as string;
			clone.nearbyRange = nearbyRange;
			clone.targetRange = targetRange;
			clone.faceObjectOnArrival = faceObjectOnArrival.Clone() as string;
			clone.facePlayerOnArrival = facePlayerOnArrival;

			return clone;
		}
	}
}
