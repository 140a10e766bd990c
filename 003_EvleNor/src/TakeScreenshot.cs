/*
 * On F9, saves a screenshot under the next unused screenshotN.png name, at superSampleFactor times
 * the screen resolution.
 */
using UnityEngine;

public class TakeScreenshot : MonoBehaviour
{
    public int superSampleFactor = 1;
    int screenshotCount;

    void Update() 
    {
        if (Input.GetKeyDown("f9")) 
        {
            string filename;
            do
            {
                // The counter starts at zero for each component, so the loop skips names already
                // on disk.
                screenshotCount++;
                filename = "screenshot" + screenshotCount.ToString() + ".png";
            }
            while (System.IO.File.Exists(filename));
            ScreenCapture.CaptureScreenshot(filename, superSampleFactor);
        }
    }
}
