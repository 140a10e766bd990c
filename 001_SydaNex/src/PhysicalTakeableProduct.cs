using UnityEngine;
using EvleNor;
using UnityEngine.UI;
using I2.Loc;

namespace SydaNex
{
    /// <summary>
    /// A subclass of TakeableProduct which represents a box of product that is physically instantiated in the environment; e.g. can be positioned and thrown.
    /// Has additional functionality for displaying its parameters without examination, using UI elements added in the inspector.
    /// </summary>
    public class PhysicalTakeableProduct : TakeableProduct
    {
        /// <summary>
        /// The small UI Text element that shows the product name (e.g. "Metforin"). Set in the Unity inspector.
        /// </summary>
        public Text productNameText;
        /// <summary>
        /// The large UI Text element that shows the product name (e.g. "Metforin"). Set in the Unity inspector.
        /// </summary>
        public Text productName2Text;
        /// <summary>
        /// The UI Text element that shows the generic drug components in the box e.g. "Metforin 250mg".
        /// </summary>
        public Text genericNameText;
        /// <summary>
        /// The UI Text element that shows the instructions on the front of the box.
        /// </summary>
        public Text instructionsLabelText;
        /// <summary>
        /// The UI Text element that shows the patient's name on the front of the box.
        /// </summary>
        public Text patientNameLabel;
        /// <summary>
        /// The AudioClip to play to represent this box bouncing off something.
        /// </summary>
        public AudioClip bounceClip;

        /// <summary>
        /// Implementation of the Unity MonoBehaviour Awake() method, called on prefab instantiation once. At prefab instantiation time, ensures that this is populated
        /// with the default box bounce sound if none is provided.
        /// </summary>
        public override void Awake()
        {
            // Runs the base setup before the box text and bounce clip are filled in, so inherited
            // state is ready first.
            base.Awake();

            // The box labels are only written when the inspector wired the text elements;
            // productNameText alone stands in for all five.
            if (productNameText != null)
            {
                ApplyBoxUI();
            }
            // A clip set in the inspector is kept; only an empty slot takes the shared
            // "Box_Bounce" effect.
            if (bounceClip == null)  // if we didn't get set externally
            {
                // fallback to sfxManager
                bounceClip = Globals.sfxManager.effects["Box_Bounce"];
            }
        }

        /// <summary>
        /// Copies the state of the passed product to this game object.
        /// </summary>
        /// <param name="product">The product to copy.</param>
        public override void CopyFrom(TakeableProduct product)
        {
            base.CopyFrom(product);
            // Copying data alone would leave the printed labels showing the old product, so the
            // box text is redrawn after the copy.
            if (productNameText != null)
            {
                ApplyBoxUI();
            }
        }

        /// <summary>
        /// Reassigns all of the on-box UI elements with the visible data from this product. E.g. sets "Hydrochlorothiazide 250mg". Also sets product name, instructions and patient name.
        /// </summary>
        protected void ApplyBoxUI()
        {
            // set visible text
            instructionsLabelText.text = instructions;
            productNameText.text = objectName;
            productName2Text.text = objectName;
            genericNameText.text = examineText;
            patientNameLabel.text = patientName;
        }

        /// <summary>
        /// Callback for a collision. Plays the bounce sound, louder for harder impacts.
        /// </summary>
        /// <param name="c">The collision object, used for the impact speed.</param>
        void OnCollisionEnter(Collision c)
        {
            if (audioSource != null && bounceClip != null)
            {
                audioSource.clip = bounceClip;
                // Volume scales with impact speed over 6, so a 3 m/s hit plays at half the sfx
                // volume and 6 m/s at full; faster hits give a factor above 1.
                audioSource.volume = AudioSettingsMenu.sfxVolume * (c.relativeVelocity.magnitude / 6.0f);
                // A spatialBlend of 1 makes the bounce fully 3D, heard from where the box is.
                audioSource.spatialBlend = 1.0f;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Callback for when a shot is fired from the box pistol weapon at us. Sends us flying.
        /// </summary>
        /// <param name="gun">The gun that shot at us -- contains data about how hard to send us flying.</param>
        private void Shot(TakeableProjectileWeapon gun)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                if (gun.explosive)
                {
                    // Explosive shots push from the box's own position, with force fading across
                    // the gun's explosionRadius.
                    rb.AddExplosionForce(gun.appliedForce, transform.position, gun.explosionRadius);
                }
                else
                {
                    // The direction runs from the gun towards the box, so the box is pushed away
                    // from the shooter.
                    rb.AddForce((-(gun.transform.position - transform.position).normalized) * gun.appliedForce);
                }
            }
        }

    } // PhysicalTakeableProduct

} // namespace
