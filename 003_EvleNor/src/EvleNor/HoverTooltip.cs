using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using I2.Loc;
using TMPro;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Shows one shared tooltip panel after the pointer has rested on this object for hoverDelay
    /// seconds.
    /// </summary>
    public class HoverTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {

        public LocalizedString toolTipText = "";

        // The tooltip is mutually exclusive and it's shared among all objects with this script.
        // It gets disabled if it's not doing a tooltip.
        protected static TextMeshProUGUI toolTip;
        protected static GameObject toolTipPanel;

        /// <summary>
        /// Infinity means no hover is pending; StartListening stores the real start time.
        /// </summary>
        protected float timeStartedHover = float.PositiveInfinity;
        protected float hoverDelay = 1.2f;
        protected Vector2 mousePositionAtHoverStart;

        private int xOffsetAmount = 150;
        private int yOffsetAmount = 75;

        private bool isSelected = false;

        protected void Awake()
        {
            // Standard locally statically scoped references to the main tooltip object.
            if (toolTipPanel == null)
            {
                // Only the first instance to wake does the lookup; every other instance reuses the
                // static references.
                toolTipPanel = GameObject.Find("HoverTooltipPanel");
                if (toolTipPanel == null)
                {
                    Debug.LogError("HoverTooltip::Awake::Unable to find HoverTooltipPanel!");
                    return;
                }
                toolTip = toolTipPanel.GetComponentInChildren<TextMeshProUGUI>();
                if (toolTip == null) {
                    Debug.LogError("HoverTooltip::Awake::Could not find TooltipText!");
                    // why are you giving me an error? Just fill it.
                    toolTip = gameObject.AddComponent<TextMeshProUGUI>(); }
                // The panel and text must not catch raycasts, or the tooltip appearing under the
                // cursor would fire a pointer exit and close itself at once.
                toolTipPanel.GetComponent<Image>().raycastTarget = false;
                toolTip.raycastTarget = false;
            }
        }

        /// <summary>
        /// This runs on every instance, so one key press closes the shared tooltip no matter which
        /// object raised it.
        /// </summary>
        private void Update()
        {
            // Any key press will dismiss the tooltip.
            if( Input.anyKey ) { CloseTooltip(); }

            // Is anything looking to raise a tooltip?
            if( !toolTip.enabled && ( Time.time > timeStartedHover + hoverDelay ) ) { StartCoroutine(OpenTooltip()); }
        }

        /// <summary>
        /// Closing on disable stops a hidden object from leaving the shared panel shown.
        /// </summary>
        private void OnDisable() { CloseTooltip(); }

        private void StartListening()
        {
            timeStartedHover = Time.time;
            // Get mouse position as close to worldspace as raycasting.
            UpdateMousePosition();
        }

        /// <summary>
        /// Places the panel next to the cursor, choosing the side from where on screen the hover
        /// started.
        /// </summary>
        System.Collections.IEnumerator OpenTooltip()
        {
            // Update mouse positions based on screen position
            UpdateMousePosition();

            toolTipPanel.SetActive(true);
            // Enable the tooltip and set text
            toolTip.enabled = true;
            toolTip.text = toolTipText;

            // Just a guess.
            float aspectRatio = 1.6f;
            // How many ui units per width?
            float widthRatio = Screen.width / 100f;
            // On a 1920x1080 screen this gives 19.2 and 13.5, and a panel 300 wide gets
            // xOffsetAmount = round(300 / (1.6 * 19.2)) = 10.
            float heightRatio = Screen.height / 80f;
            // Get the tooltip dimensions from the UIrect windows UI component.
            RectTransform panelTransform = toolTipPanel.transform as RectTransform;
            // We want to know where the top left corner of the tooltip is, so we halve the width 
            // and divide by the aspect rotio, which gives us the horizontal distance the back is going to
            // extend past the origin.
            xOffsetAmount = Mathf.RoundToInt( panelTransform.sizeDelta.x / (aspectRatio * widthRatio) );
            // THE BELOW VALUE IS A WILD GUESS
            yOffsetAmount = Mathf.RoundToInt( panelTransform.sizeDelta.y / (1.8f) / (aspectRatio * heightRatio) );

            // It seems that sizeDelta is incorrect and has the wrong value on the first frame,
            // but it's recalculated in the next frame correctly, so we defer calculation to 
            // the next frame after starting the process to move the tooltip.
            yield return new WaitForEndOfFrame();

            // Recalculate the size in case it's gotten larger because of the localization
            xOffsetAmount = Mathf.RoundToInt(panelTransform.sizeDelta.x / (aspectRatio * widthRatio));
            // THE BELOW VALUE IS A WILD GUESS
            yOffsetAmount = Mathf.RoundToInt(panelTransform.sizeDelta.y / (1.8f) / (aspectRatio * heightRatio));

            // Start by putting the tooltip back assuming that it's at the right of the cursor/
            // (which is, backward logically, to the left)
            int x = -xOffsetAmount;
            // If we are on the right side of the screen, put the tooltip on the right,
            if (mousePositionAtHoverStart.x > 0.6 * Screen.width) { x = -xOffsetAmount; }

            // If we are on the left side center of the screen, put the tooltip on the left of the cursor
            if (mousePositionAtHoverStart.x < 0.4 * Screen.width) { x = xOffsetAmount+5; }

            // Stays level with the cursor unless the cursor is in the bottom 30 percent of the
            // screen.
            int y = 0;
            // If we are near the bottom of the screen, put the tooltip above the cursor
            if ( mousePositionAtHoverStart.y < 0.3 * Screen.height ) { y = yOffsetAmount; }

            // The local position is reset first, then the world position beside the cursor is set.
            toolTipPanel.transform.localPosition = Vector3.zero;
            toolTipPanel.transform.position = mousePositionAtHoverStart + new Vector2(x, y);
        }

        /// <summary>
        /// Clears the shared state; any instance may call this, including one that did not open the
        /// tooltip.
        /// </summary>
        private void CloseTooltip()
        {
            toolTipPanel.SetActive(false);
            toolTip.enabled = false;
            toolTip.text = "";
            timeStartedHover = float.PositiveInfinity;
            isSelected = false;
        }



        public void OnPointerEnter(PointerEventData eventData) { StartListening(); }
        public void OnPointerExit(PointerEventData eventData) { CloseTooltip(); }
        public void OnPointerDown(PointerEventData eventData) { }

        private void UpdateMousePosition()
        {
            Vector3 mousePosition = Input.mousePosition;
            mousePosition.z = 0.33f;
            // Converts through the menu's UI camera, with z = 0.33 as the depth in front of it.
            mousePosition = SimMainMenuSingleton.instance.uiCamera.ScreenToWorldPoint(mousePosition);
            mousePositionAtHoverStart = mousePosition;
        }
    }
}
