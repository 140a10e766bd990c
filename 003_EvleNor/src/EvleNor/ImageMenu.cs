/*
 * Displays an image, taken from an attached ImageResponse when one is set, along with the license
 * badge and author name that match the response's license type. The response is used for one open
 * and then cleared. A later open without a new response therefore shows the last image again, with
 * every license mark hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor {
  public class ImageMenu : Menu {

    public Texture2D image;
    public ImageResponse imageResponse;

    public RawImage uiImage;
    public RawImage CC_0_Image;
    public RawImage CC_BY_Image;
    public RawImage CC_BY_SA_Image;
    public RawImage CC_BY_ND_Image;

    public Text CC_AuthorName;

    public override void open(bool playSound = true) {
      if (Menu.currentlyOpen == null) {
        lastMenu = null;
      }

      if (imageResponse != null) {
        if (imageResponse.image != null) {
          image = imageResponse.image;
        }
      }

      uiImage.texture = image;
      LayoutElement layout = uiImage.GetComponent<LayoutElement>();
      // Preferred size is the image size capped by the RawImage's rect. For example, a 2048x1024
      // image in an 800x600 rect prefers 800 wide and 600 tall, with minimums of 512 wide and 256
      // tall.
      layout.preferredHeight = Mathf.Min(image.height, uiImage.rectTransform.sizeDelta.y);
      layout.preferredWidth = Mathf.Min(image.width, uiImage.rectTransform.sizeDelta.x);

      layout.minHeight = image.height/4;
      layout.minWidth = image.width/4;

      // Every badge is hidden first so only the one for this license shows; the Owner license
      // shows none.
      DisableAllLicenseImages();

      if (imageResponse != null) {
        switch (imageResponse.licenseType) {
          case (ImageResponse.License.Owner): {
              break;
            }
          case (ImageResponse.License.CC_0): {
              CC_0_Image.enabled = true;
              break;
            }
          case (ImageResponse.License.CC_BY): {
              CC_AuthorName.text = imageResponse.authorName;
              CC_AuthorName.enabled = true;
              CC_BY_Image.enabled = true;
              break;
            }
          case (ImageResponse.License.CC_BY_SA): {
              CC_AuthorName.text = imageResponse.authorName;
              CC_AuthorName.enabled = true;
              CC_BY_SA_Image.enabled = true;
              break;
            }
          case (ImageResponse.License.CC_BY_ND): {
              CC_AuthorName.text = imageResponse.authorName;
              CC_AuthorName.enabled = true;
              CC_BY_ND_Image.enabled = true;
              break;
            }
          default: {
              break;
            }
        }
      }

      imageResponse = null;
      base.open();
    }

    private void DisableAllLicenseImages() {
      CC_AuthorName.enabled = false;
      CC_0_Image.enabled = false;
      CC_BY_Image.enabled = false;
      CC_BY_ND_Image.enabled = false;
      CC_BY_SA_Image.enabled = false;
    }
  }
}
