/*
 * A base component for menus that rebuild their children from prefabs. It clears child objects,
 * fills named child text and image components, and can freeze scroll-view layouts once their
 * content stops resizing. On enable, a coroutine waits for the content size to settle, then turns
 * off the ContentSizeFitter and every LayoutGroup below it and records them. On disable, the
 * recorded components are turned back on. An override of OnEnable or OnDisable that skips the base
 * call also skips this freezing or restoring.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

namespace EvleNor
{
    public class MenuPopulator : MonoBehaviour
    {

        public bool disableScrollLayouts = false;
        /// <summary>
        /// Destroys children from the last index downward and keeps the last saveX. Example: with 5
        /// children and saveX 2, indices 2, 1 and 0 are destroyed and 3 and 4 are kept. Destroy is
        /// deferred to the end of the frame, so childCount still includes these children right
        /// after the call.
        /// </summary>
        protected void ClearTransform(Transform t = null, int saveX = 0)
        {
            if (t == null) { t = transform; }

            for (int i = t.childCount - 1 - saveX; i >= 0 ; i--)
            {
                Destroy(t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Keeps the first saveX children instead. Example: with 5 children and saveX 2, indices 4,
        /// 3 and 2 are destroyed and 0 and 1 are kept.
        /// </summary>
        protected void ClearTransformFrontloaded(Transform t = null, int saveX = 0)
        {
            if (t == null) { t = transform; }

            for (int i = t.childCount - 1; i >= saveX; i--)
            {
                Destroy(t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Transform.Find with a plain name searches only immediate children. The legacy Text
        /// component is preferred, and TextMeshProUGUI is used only when there is no Text.
        /// </summary>
        protected void SetChildText( GameObject origin, string childName, string newText )
        {
            Transform t = origin.transform.Find(childName);
            if(t == null) { Debug.LogError(gameObject.name + "::SetChildText::Could not find transform by name " + childName); return; }
            Text tempText = t.GetComponent<Text>();
            TextMeshProUGUI tmText = t.GetComponent<TextMeshProUGUI>();
            if(tempText == null && tmText == null) { Debug.LogError(gameObject.name + "::SetChildText::Found " + childName + " but no Text component!"); return; }
            if (tempText != null) { tempText.text = newText; } else { tmText.text = newText; }
            // Disabling I2 to allow the above.
            if (t.GetComponent<Localize>()) { t.GetComponent<Localize>().enabled = false; }
        }

        protected void SetChildIcon(GameObject origin, string childName, Texture newText)
        {
            Transform t = origin.transform.Find(childName);
            if (t == null) { Debug.LogError(gameObject.name + "::SetChildText::Could not find transform by name " + childName); return; }
            RawImage tempImage = t.GetComponent<RawImage>();
            if (tempImage == null ) { Debug.LogError(gameObject.name + "::SetChildText::Found " + childName + " but no RawImage component!"); return; }
            // A null texture hides the whole icon object instead of showing an empty image.
            if (newText == null) { tempImage.gameObject.SetActive(false); }
            else { tempImage.texture = newText; }
        }

        /// <summary>
        /// Collects the components the freeze step turned off, so EnableScrollViewLayoutElements
        /// can turn them back on.
        /// </summary>
        private List<MonoBehaviour> elementsDisabled = new List<MonoBehaviour>();

        protected IEnumerator DisableScrollViewLayoutElements(RectTransform t = null)
        {
            if (disableScrollLayouts)
            {
                if (t == null) { t = transform as RectTransform; }

                // Wait three frames to allow the content to populate.
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                // Starting from zero makes the loop run at least once unless the size is already
                // zero. It stops on the first frame whose sizeDelta equals the previous frame's.
                Vector2 lastFrameSizeDelta = Vector2.zero;

                // Now, wait until the content has stopped changing.
                while( t.sizeDelta != lastFrameSizeDelta)
                {
                    lastFrameSizeDelta = t.sizeDelta;
                    yield return new WaitForEndOfFrame();
                }

                ContentSizeFitter contentSize = t.GetComponent<ContentSizeFitter>();
                if (contentSize != null) { contentSize.enabled = false; elementsDisabled.Add(contentSize); }

                // GetComponentsInChildren includes layout groups on t itself as well as on active
                // descendants.
                LayoutGroup[] layoutGroups = t.GetComponentsInChildren<LayoutGroup>();
                foreach (LayoutGroup g in layoutGroups)
                {
                    if (g != null) { g.enabled = false; if (!elementsDisabled.Contains(g)) { elementsDisabled.Add(g); } }
                }
            }
        }

        protected virtual void OnEnable()
        {
            StartCoroutine(DisableScrollViewLayoutElements());
        }

        protected virtual void OnDisable()
        {
            EnableScrollViewLayoutElements();
        }

        protected void EnableScrollViewLayoutElements()
        {
            foreach(MonoBehaviour mb in elementsDisabled)
            {
                // Null entries are skipped because a recorded component may have been destroyed
                // since it was recorded.
                if (mb != null) { mb.enabled = true; }
            }
        }


    }
}
