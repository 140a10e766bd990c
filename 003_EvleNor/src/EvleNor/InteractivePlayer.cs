/*
 * Turns the player's view toward a target named by a string. The name is resolved in this order:
 * the Conversationalist registry (using an InteractiveNPC's head when it has one, otherwise the
 * NPC's own GameObject), then a scene GameObject with that name, then any InteractiveObject whose
 * objectName matches. A target that is found goes to DisableableMouseLook.LookAt, while an empty
 * name or "none" clears the Walker's look target instead. If the GameObject has no Walker, nothing
 * happens beyond a log.
 */
using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// InteractivePlayer script for player interaction control
    /// 
    /// Dependencies:
    ///  Walker
    ///  Conversationalist
    ///  DisableableMouseLook
    /// </summary>
    public class InteractivePlayer : InteractiveObject
    {
        /// <summary>
        /// Looks at specified look target
        /// </summary>
        /// <param name="lookAtTarget">game object that we should look at</param>
        public void SetWalkerLookAtTarget(string lookAtTarget)
        {
            Walker walker = GetComponent<Walker>();
            if (walker == null)
            {
                Debug.Log(gameObject.name + "::InteractivePlayer::SetWalkerLookAtTarget::Tried to look at " + lookAtTarget + " but there's no walker here.");
            }
            else
            {
                // Both "" and "none" mean stop looking at anything.
                if (lookAtTarget != "" && lookAtTarget != "none")
                {
                    GameObject target = null;
                    if (target == null)
                    {
                        Conversationalist c;
                        if (Conversationalist.allConversationalists.TryGetValue(lookAtTarget, out c))
                        {
                            InteractiveNPC n = c as InteractiveNPC;
                            if (c != null)
                            {
                                // Uses the head transform when the NPC defines one and falls back
                                // to the NPC's own GameObject otherwise.
                                if (n != null && ((InteractiveNPC)c).head != null)
                                {
                                    target = n.head.gameObject;
                                }
                                else
                                {
                                    target = c.gameObject;
                                }
                            }
                        }
                    }

                    if (target == null)
                    {
                        target = GameObject.Find(lookAtTarget);
                    }

                    if (target == null)
                    {
                        // The scan does not break, so when several objects share the objectName,
                        // the last one returned by FindObjectsOfType is used.
                        InteractiveObject[] io_arr = FindObjectsOfType<InteractiveObject>();   // might be more than one!
                        foreach (InteractiveObject io in io_arr)
                        {
                            if (io.objectName == lookAtTarget)
                            {
                                target = io.gameObject;
                            }
                        }
                    }

                    if (target != null)
                    {
                        DisableableMouseLook.LookAt(target.transform);
                    }
                    else
                    {
                        // A name that cannot be resolved leaves the current view unchanged apart
                        // from this log.
                        Debug.Log("InteractivePlayer::SetWalkerParameters::Couldn't find the request look target " + lookAtTarget);
                    }
                }
                else
                {
                    walker.SetLookTarget(null);
                }
            }
        }
    }
}
