/*
 * Lets a walker mount this frame. "use" sends the interacting entity's Walker to mountPoint and
 * records that entity as the avatar. WalkerArrived then parents the frame under the walker,
 * remembers the old parent and sets occupied. "stop using", or Escape while occupied, restores the
 * parent and detaches the walker, and ResetState restores the parent before the base reset. The
 * menu offers "use" or "stop using" depending on whether an avatar is set, and neither when there
 * is no mount point.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using I2.Loc;

namespace EvleNor
{
    /// <summary>
    /// InteractiveObject with functionality for walking frame interactions.
    /// 
    /// Dependencies: None
    /// </summary>
    public class InteractiveWalkingFrame : InteractiveObject
    {
        public float uprightness = 1f;
        public GameObject mountPoint;
        public GameObject avatar;
        public GameObject exitMountPoint;   // only used on destroy when walker has left mountpoint
        public Transform leftHandInteractPoint;
        public Transform rightHandInteractPoint;
        protected bool occupied = false;

        private Transform originalParentNode = null;

        public override void Awake()
        {
            base.Awake();
            // Falls back to the mount point, so after Awake exitMountPoint is set whenever
            // mountPoint is.
            if (exitMountPoint == null)
            {
                exitMountPoint = mountPoint;
            }
        }

        public override void ResetState()
        {
            if (occupied)
            {
                // originalParentNode was stored when the walker arrived.
                transform.SetParent(originalParentNode);
            }
            base.ResetState();
        }

        void Update()
        {
            if (occupied && avatar != null)
            {
                // Escape dismounts with a null target, but stop_using still requires the avatar to
                // be the interacting entity.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    stop_using(null);
                }
            }
        }
        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            var options = base.getMenuOptions(fetchAll);
            if (mountPoint != null)
            {
                if (avatar == null || fetchAll)
                {
                    options.Add("use", this.use);
                }
                if (avatar != null || fetchAll)
                {
                    options.Add("stop using", this.stop_using);
                }
            }

            return options;
        }

        public string use(InteractiveObject target = null)
        {
            // occupied is set only in WalkerArrived, so this check applies only once a walker has
            // actually arrived.
            if (occupied)
            {
                return LocalizationManager.GetTranslation("ErrorMessage/Already taken");
            }

            Walker w = interactingEntity.GetComponent<Walker>();
            if (w != null)
            {
                avatar = interactingEntity;
                w.targetReached = false;
                w.walkerDestination.targetRange = 1.0f;
                w.walkerDestination.nearbyRange = 3f;
                w.SetTarget(mountPoint.transform, this);
                w.enabled = true;
            }
            else
            {
                return LocalizationManager.GetTranslation("ErrorMessage/I cant");
            }
            return "";
        }

        public string stop_using(InteractiveObject target = null)
        {
            // Only an entity that is both the avatar and the current interacting entity can
            // dismount; otherwise nothing changes.
            if (avatar != null && avatar == interactingEntity)
            {
                transform.SetParent(originalParentNode);
                avatar.GetComponent<Walker>().DetachFromWalkingFrame(this);
                avatar = null;
                occupied = false;
            }
            return "";
        }

        public void WalkerArrived(Walker w)
        {
            Debug.Log("Arrived at the walking frame");
            w.Stop();
            // use has already set avatar to the interacting entity, so that same walker is
            // accepted; a different walker is refused and logged.
            if (avatar == null || avatar == w.gameObject)
            {
                // Saved before reparenting so stop_using and ResetState can put the frame back.
                originalParentNode = transform.parent;
                w.AttachToWalkingFrame(this);
                transform.SetParent(w.transform);
                occupied = true;
                avatar = w.gameObject;
            }
            else
            {
                Debug.LogError("InteractiveWalkingFrame::WalkerArrived:: " + w.gameObject.name + " arrived at InteractiveWalkingFrame, but it was already occupied.");
            }
        }
    }
}
