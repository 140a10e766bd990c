/*
 * Lists image attachments as ViewImageForm rows, keeping the last saveAmount children through
 * ClearTransform.
 */
namespace EvleNor
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ViewImageAttachmentsPopulator : MenuPopulator
    {
        public GameObject itemPrefab;

        protected List<ImageResponse> currentImageResponses;
        public int saveAmount;

        public void Populate(List<ImageResponse> imageResponses) {
            currentImageResponses = imageResponses;

            Transform buttonTransform = null;
            // With saveAmount 2 and six children, child 4 (the first kept one) is captured before
            // clearing and moved to the end after each row; with 0 nothing is captured or moved.
            if (saveAmount > 0) {
                buttonTransform = transform.GetChild(transform.childCount - saveAmount);
            }

            ClearTransform(saveX: saveAmount);

            foreach (ImageResponse r in imageResponses) {
                GameObject go = Instantiate(itemPrefab, transform, false);
                ViewImageForm vif = go.GetComponent<ViewImageForm>();
                vif.SetupForm(r);

                if (buttonTransform != null) {
                    buttonTransform.SetAsLastSibling();
                }
            }
        }

    }
}
