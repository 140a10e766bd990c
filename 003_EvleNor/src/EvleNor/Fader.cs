/*
 * Fades an Image on this object between clear and black. StartFader sets the starting colour,
 * direction and speed. Update then eases the colour toward the target until alpha is within 0.05
 * of it. At that point it sends finishNotification to the requester through SendMessage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
  public class Fader : MonoBehaviour {
    public bool fading;
    public float fadeSpeed = 1f;
    public bool isBlack;

    public bool fadeToBlack;

    protected Image blackImage;
    public float startTime;

    public MonoBehaviour requester;
    public string finishNotification = "";

    /// <summary>
    /// Alpha tolerance that ends a fade, needed because the easing Lerp only ever gets close to its
    /// target.
    /// </summary>
    private float approximation = .05f;

		public void StartFader(bool fadeToBl, float fadeSp = 1f, MonoBehaviour req = null, string fin = "")
		{
      fading = true;

      requester = req;
      finishNotification = fin;

			if (blackImage == null)
			{
				blackImage = gameObject.GetComponent<Image>();

			}

			if (blackImage == null)
			{
				Debug.LogError("Fader::StartFader::Cannot do fade, no black image found! Does it exist?");
			}

      blackImage.enabled = true;

      fadeSpeed = fadeSp;

      fadeToBlack = fadeToBl;

      if (fadeToBl)
      {
        // isBlack becomes true as soon as a fade to black starts, before the image is dark.
        blackImage.color = Color.clear;
        isBlack = true;
      }
      else
      {
        blackImage.color = Color.black;
      }

      startTime = Time.time;
    }

    private void FadeToClear()
    {
      // Each frame moves fadeSpeed × deltaTime of the remaining distance; at 1.0 and 60 fps, alpha
      // falls from 1 to 0.05 in about 178 frames, roughly 3 seconds.
      blackImage.color = Color.Lerp(blackImage.color, Color.clear, fadeSpeed * Time.deltaTime);

      if (Mathf.Abs(blackImage.color.a - Color.clear.a) <= approximation)
      {
        fading = false;
        // The image is turned off once clear, so it stops drawing until the next StartFader.
        blackImage.enabled = false;
        isBlack = false;

        if (requester != null)
        {
          requester.SendMessage(finishNotification);
        }
      }
    }

    private void FadeToBlack()
    {
      blackImage.color = Color.Lerp(blackImage.color, Color.black, fadeSpeed * Time.deltaTime);

      if (Mathf.Abs(blackImage.color.a - Color.black.a) <= approximation)
      {
        // Snaps to full black, because the Lerp stopped within the tolerance rather than reaching
        // it.
        blackImage.color = Color.black;
        isBlack = true;
        fading = false;


        if (requester != null)
        {
          requester.SendMessage(finishNotification);
        }
      }
    }

    void Update()
    {
      if (fading == true)
      {
        if (fadeToBlack == true)
        {
          FadeToBlack();
        }
        else
        {
          FadeToClear();
        }
      }
    }
  }
}
