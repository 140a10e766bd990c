/*
 * Shows one image attachment's name and texture, with a button that fires that image response at
 * once.
 */
namespace EvleNor
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class ViewImageForm : MonoBehaviour
    {
        public Text imageNameText;
        public RawImage imagePreviewIcon;
        public Button viewImageButton;

        public void SetupForm(ImageResponse imageResponse) {
            if (imageResponse == null) {
                Debug.LogError("ViewImageForm::SetupForm::Null imageResponse.");
                return;
            }

            imageNameText.text = imageResponse.imageName;
            imagePreviewIcon.texture = imageResponse.image;

            // Listeners are cleared first, so reusing the row for another attachment fires only
            // the new one.
            viewImageButton.onClick.RemoveAllListeners();
            viewImageButton.onClick.AddListener(() => {
                imageResponse.FireImmediately();
            });
        }


    }
}
