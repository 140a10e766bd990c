using UnityEngine;
using TMPro;

namespace EvleNor
{
    /// <summary>
    /// Text controller.
    /// This is an extension of the HUD class, designed to be specifically useful
    /// for displaying temporary information cards on screen.
    /// </summary>
    public class TextController : HUD
    {
        // ------ VARIABLES ------

        /// <summary>
        /// Generalized time parameters (in seconds)
        /// </summary>
        public float timeToDisplay = 3;
        public float additionalTimePer100Chars = 1.5f;
        public string text = "";
        float additionalTime = 0;

        float countdown = 0;

        /// <summary>
        /// Reference to the TextMeshPro element which this class manages.
        /// </summary>
        public TextMeshProUGUI textElement;

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            ignoreInCount = true;
            openable = true; // overriding openability
            base.Awake();
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        void Update()
        {
            // The countdown only runs while open. When it reaches zero the card closes.
            if (isOpen)
            {
                countdown -= Time.deltaTime;
                if (countdown <= 0)
                {
                    close();
                }
            }
        }

        /// <summary>
        /// This is a function called by SimScript to send text commands to the text controller.
        /// </summary>
        public void SetText(string tex)
        {
            heading = new GUIContent(tex);
            // Sending the same text again resets the countdown but does not reopen the card if it
            // is already open. tex must not be null, because Equals is called on it.
            bool hasChanged = text != tex;
            if (hasChanged)
            {
                textElement.text = tex;
            }
            text = tex;

            if (!tex.Equals(""))
            {
                // Example: 200 characters gives 1.5 × 2 = 3 extra seconds. With a readSpeed of 1
                // that makes 3 + 3 = 6 seconds on screen.
                additionalTime = additionalTimePer100Chars * (float)((float)tex.Length / 100.0f);
                countdown = AccessibilitySettingsMenu.readSpeed * (timeToDisplay + additionalTime);
                if (!isOpen || hasChanged)
                {
                    open();
                }
            }
            else
            {
                // An empty string hides the card instead of showing it.
                close();
            }
        }

        /// <summary>
        /// Open this instance.
        /// </summary>
        public override void open(bool playSound = true)
        {
            // base.open is not called. In VR the card is placed 1 unit in front of the main
            // camera, facing along its view.
            if (openable)
            {
                isOpen = true;
                if (canvasUI != null)
                {
                    if (vrMode)
                    {
                        canvasUI.transform.parent.rotation = Quaternion.LookRotation(Camera.main.transform.forward); // want the up = forwards because of the rotation
                        canvasUI.transform.parent.position = Camera.main.transform.position + (Camera.main.transform.forward * 1f);
                    }

                    canvasUI.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Close this instance.
        /// </summary>
        public override void close(bool playSound = true, bool immediately = false)
        {
            // The playSound argument is ignored, so closing is always silent.
            base.close(false, immediately);
        }
    }
}
