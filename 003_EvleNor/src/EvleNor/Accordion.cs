/*
 * Shows or hides a section object and turns an arrow icon to match. Every time the component is
 * enabled, a coroutine waits until the RectTransform's size stops changing and then applies
 * isOpen, so the start state is applied after layout settles. Toggle switches between Expand and
 * Contract, and both of those update isOpen. The arrow swaps sprites when upArrowSprite is set;
 * otherwise it is mirrored vertically.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Expands and collapses a section, updating its arrow icon to match
    /// </summary>
    public class Accordion : MonoBehaviour
    {
        public bool isOpen;
        public Image arrowIcon;
        public Sprite downArrowSprite, upArrowSprite;
        public GameObject expandObject;

        // Start is called before the first frame update
        void Start()
        {
            // These checks only log; Expand and Contract still throw if the references are null.
            if (arrowIcon == null)
            {
                Debug.LogError("Accordion::Awake::No arrow icon set in inspector!");
            }

            if (expandObject == null)
            {
                Debug.LogError("Accordion::Awake::No expand object set in inspector!");
            }
        }

        private void OnEnable()
        {
            // Runs on every enable, so the current isOpen state is reapplied each time the section
            // reappears.
            StartCoroutine(UpdateStatusAfterInitialized());
        }

        IEnumerator UpdateStatusAfterInitialized()
        {
            //wait for the layout to settle, then apply the open or closed state
            
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Starting from zero means a non-zero size needs at least one more frame. The loop
            // exits when two consecutive end-of-frame samples match; for example, sizes of 300,
            // 320, 320 exit on the third sample.
            var lastFrameSizeDelta = Vector2.zero;
            // The cast gives null when the transform is not a RectTransform, and reading sizeDelta
            // would then throw.
            var t = transform as RectTransform;
            while (t.sizeDelta != lastFrameSizeDelta)
            {
                lastFrameSizeDelta = t.sizeDelta;
                yield return new WaitForEndOfFrame();
            }

            if (isOpen)
            {
                Expand();
            }
            else
            {
                Contract();
            }
        }

        public void Toggle()
        {
            if (isOpen)
                Contract();
            else
                Expand();

        }

        protected void Expand()
        {
            isOpen = true;
            expandObject.SetActive(true);
            if (upArrowSprite != null)
            {
                arrowIcon.sprite = upArrowSprite;
            }
            else
            {
                // A y scale of -1 flips the single sprite so that it points the other way.
                arrowIcon.transform.localScale = new Vector3(1, -1, 1);
            }
        }

        protected void Contract()
        {
            isOpen = false;
            expandObject.SetActive(false);
            // The test checks upArrowSprite, so downArrowSprite is used only when an up sprite
            // also exists.
            if (upArrowSprite != null)
            {
                arrowIcon.sprite = downArrowSprite;
            }
            else
            {
                arrowIcon.transform.localScale = new Vector3(1, 1, 1);
            }
        }
    }
}
