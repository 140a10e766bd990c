using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

namespace EvleNor
{
    /// <summary>
    /// Defines a super generic interface for an InteractiveObject to be a sit-in-able
    /// chair that can perform animation and control locking of the avatar to the seat.
    /// </summary>
    public class InteractiveChair : InteractiveObject
    {
        /// <summary>
        /// Where to mount the NPC
        /// </summary>
        public GameObject mountPoint;

        /// <summary>
        /// The avatar sitting here
        /// </summary>
        public GameObject avatar;

        /// <summary>
        /// The Sitter that corresponds to the avatar
        /// </summary>
        protected Sitter avatarSitter;

        /// <summary>
        /// Where the player should exit this chair when they are finished
        /// If null, defaults to mountPoint
        /// </summary>
        public GameObject exitMountPoint;

        protected bool occupied = false;

        private Transform originalParentNode;

        protected Animator avatarAnimator;

        /// <summary>
        /// How upright the user should be sitting on this chair, from [0, 1]
        /// </summary>
        public float uprightness = 1.0f;

        public override void Awake()
        {
            base.Awake();

            // With no exit point set, the avatar leaves from where it sat.
            if (exitMountPoint == null)
                exitMountPoint = mountPoint;
        }

        public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, System.Func<InteractiveObject, string>> options =
                base.getMenuOptions(fetchAll);

            if (this.mountPoint != null)
            {
                // Sitting is listed for an empty chair, for its current avatar, or when fetchAll
                // is set.
                if (this.avatar == null || fetchAll || interactingEntity == avatar)
                {
                    options.Add("sit", this.sitDown);
                }

            }
            return options;
        }

        public string sitDown(InteractiveObject target = null)
        {
            // Unlike the bed, any occupied chair refuses, including its own avatar.
            if (occupied)
                return LocalizationManager.GetTranslation("ErrorMessage/Already taken");

            this.avatarSitter = this.interactingEntity.GetComponent<Sitter>();
            this.avatarAnimator = this.interactingEntity.GetComponent<Animator>();

            if (this.avatarSitter != null)
            {
                this.avatarSitter.SitDown(mountPoint.transform, this, uprightness);

     
                // The avatar is recorded only when a Sitter was found.
                this.avatar = this.interactingEntity;


                return "";
            }
            else
                return LocalizationManager.GetTranslation("ErrorMessage/I cant");

        }

    }
}
