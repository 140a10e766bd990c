using System.Collections.Generic;
using UnityEngine;
using EvleNor.Helpers;
using I2.Loc;

namespace EvleNor
{
    /// <summary>
    /// Defines a hospital bed that can be sat on, lain on, and raised or lowered.
    /// </summary>
    public class InteractiveBed : InteractiveChair
    {
        /// <summary>
        /// -1 marks "not yet captured", so the initial raise is stored only on the first Start.
        /// </summary>
        protected float startRaisedPercent = -1.0f;

        /// <summary>
        /// The current [0.0, 1.0] value of how raised the headrest portion of the bed currently is
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float raisedPercent;

        /// <summary>
        /// How long, in seconds, that it takes for the bed to raise/lower over its range
        /// </summary>
        float bedRaiseTime = 1.5f;

        /// <summary>
        /// Used to move the bed's pillow mechanism
        /// </summary>
        public Animator pillowAnimator;

        /// <summary>
        /// Used to move the bed's headrest mechanism
        /// </summary>
        public Animator bedAnimator;

        /// <summary>
        /// Where in the bed's co-ordinate space a player lies down on the bed
        /// </summary>
        public GameObject lieMountPoint;

        /// <summary>
        /// Used to handle moving the bed from whatever its current raised percent is to its
        /// raising target
        /// </summary>
        protected FloatInterpolaterer raising;

        /// <summary>
        /// Used to handle lowering the bed from whatever its current raised percent is to
        /// its lowering target
        /// </summary>
        protected FloatInterpolaterer lowering;


        protected SkinnedMeshRenderer blanketRenderer;

        protected virtual void Start()
        {
            if (pillowAnimator != null)
            {
                if (this.avatar != null)
                {
                    // The pillow shows as pressed when the bed already has an avatar at start.
                    pillowAnimator.SetFloat("depressed", 1);
                }
                else
                {
                    pillowAnimator.SetFloat("depressed", 0);
                }
            }

            

            blanketRenderer = this.transform.Find("GEO_HospitalBlanket")?.GetComponent<SkinnedMeshRenderer>();

            raising = null;
            lowering = null;

            if (this.startRaisedPercent < 0)
            {
                this.startRaisedPercent = this.raisedPercent;  // store the initial state
            }

            this.ResetState();
        }


        /// <summary>
        /// Resets state, based on whatever was set in Start()
        /// </summary>
        public override void ResetState()
        {
            raisedPercent = startRaisedPercent;
            if (bedAnimator != null)
            {
                bedAnimator.SetFloat("raised", raisedPercent);
            }
            this.raising = null;
            this.lowering = null;
            SetBlanketRenderer();

            base.ResetState();
        }

        /// <summary>
        /// Handles interpolating the bed's raising/lowering, if a raising/lowering event is
        /// is being captured
        /// </summary>
        void Update()
        {
            // If both interpolators are active, raising wins.
            if (raising != null && raising.isActive())
            // Currently raising the bed
            {
                raisedPercent = raising.CurrentValue();
                bedAnimator.SetFloat("raised", raisedPercent);

            }
            else if (lowering != null && lowering.isActive())
            // Currently lowering the bed
            {
                raisedPercent = lowering.CurrentValue();
                bedAnimator.SetFloat("raised", raisedPercent);

            }


            SetBlanketRenderer();


            if (this.avatarAnimator != null && this.avatarSitter != null)
            {
                if (avatarSitter.isLaying())
                {
                    // While lying, the avatar's uprightness follows the bed's raise; while sitting
                    // it uses the chair's fixed value.
                    avatarAnimator.SetFloat("sitting_upright", raisedPercent); // This is to match direction of raise between avatar and bed

                }
                else if (avatarSitter.isSitting())
                {
                    // Run this if spending time on the bed as a chair
                    avatarAnimator.SetFloat("sitting_upright", uprightness);

                }  
            }
        }

        /// <summary>
        /// Updates the blanket SkinnedMeshRenderer's BlendShape based on its current state.
        /// 
        /// GEO_HospitalBlanket:
        ///     Blend Shape "Is_Laying": [0,1] 0=blanket hidden, 1=blanket shown
        ///     Blend Shape "raise": [0,1]: 1=blanket is at max folded amount
        /// 
        /// </summary>
        public void SetBlanketRenderer()
        {
            if (blanketRenderer == null)
                return;



            if (this.avatar != null && this.avatarSitter != null && this.avatarSitter.isLaying())
            //// The blanket is shown, and the model should follow the bed's raising instead of the avatar's folding

            {
                // Blend shape indices used here: 0 raise, 1 shown, 2 bedding size. Weights run 0
                // to 100.
                blanketRenderer.SetBlendShapeWeight(1, 100); // the avatar is laying down, so show the blanket 



                AttackableEntity enemy = this.avatar.GetComponent<AttackableEntity>();
                if (enemy != null)
                {
                    blanketRenderer.SetBlendShapeWeight(2, enemy.bedSize); // this sets the size of the the bedding depending on the male or female model     
                }

                // Scales the 0 to 1 raise to blend weight, so 0.5 gives 50.
                blanketRenderer.SetBlendShapeWeight(0, raisedPercent * 100);


            }
            else
            //// The blanket is hidden
            {
                blanketRenderer.SetBlendShapeWeight(1, 0); // the avatar is not laying down, so hide the blanket             
                blanketRenderer.SetBlendShapeWeight(2, 0); // this sets no bedding       

            }
        }

        public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, System.Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);


            if (this.lieMountPoint != null)
            {
                if (this.avatar == null || fetchAll || interactingEntity == avatar)
                {
                    options.Add("lie", this.lieDown);
                }

            }


            if (this.bedAnimator != null)
            {
                // Lowering is offered only above 0.8 and raising only below 0.2. Between them
                // neither is listed unless fetchAll.
                if (this.raisedPercent > 0.8f || fetchAll)
                {
                    options.Add("lower bed", LowerBed);
                }
            }

            if (this.bedAnimator != null)
            {
                if (this.raisedPercent < 0.2f || fetchAll)
                {
                    options.Add("raise bed", RaiseBed);
                }
            }

            return options;
        }

        public string RaiseBed(InteractiveObject target=null)
        {
            // Always animates the full range from 0 to 1 over bedRaiseTime, whatever the current
            // value.
            raising = new FloatInterpolaterer(
                Time.time,
                this.bedRaiseTime,
                0.0f,
                1.0f
            );

            Globals.sessionManager.LogAction("raised bed", objectName);
            if (Globals.playerManager != null)
            {
                if(this.interactingEntity == Globals.playerManager.avatar)
                    Globals.playerManager.AddHandGerms(0.5f);
            }
            return "";
        }

        public string LowerBed(InteractiveObject target = null)
        {
            lowering = new FloatInterpolaterer(
                Time.time,
                this.bedRaiseTime,
                1.0f,
                0.0f
            );
            Globals.sessionManager.LogAction("lowered bed", this.objectName);
            if (Globals.playerManager != null)
            {
                if (this.interactingEntity == Globals.playerManager.avatar)
                    Globals.playerManager.AddHandGerms(0.5f);
            }
            return "";
        }


        /// <summary>
        /// Makes the interacting entity lie down on this bed.
        /// </summary>
        /// <param name="target">Unused</param>
        public virtual string lieDown(InteractiveObject target = null)
        {
         
            // The current occupant may lie down again; anyone else is refused.
            if (occupied && avatar != interactingEntity)
                return LocalizationManager.GetTranslation("ErrorMessage/Already taken");

            // The avatar is recorded before the Sitter check, so it is set even when lying down
            // fails.
            this.avatarSitter = this.interactingEntity.GetComponent<Sitter>();



            this.avatarAnimator = this.interactingEntity.GetComponent<Animator>();
            this.avatar = this.interactingEntity;

            if (this.avatarSitter != null)
            {
                avatarSitter.LieDown(lieMountPoint.transform, exitMountPoint.transform, this);

                return "";
            }
            else
                return LocalizationManager.GetTranslation("ErrorMessage/I cant");

        }

        /// <summary>
        /// True whenever the blanket mesh was found under this bed.
        /// </summary>
        public bool HasBlanket()
        {
            if (this.blanketRenderer != null)
                return true;
            else
                return false;
        }
    }
}
