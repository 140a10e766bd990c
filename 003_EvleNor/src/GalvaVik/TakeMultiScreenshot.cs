/*
 * On a key press, runs a coroutine that hides an optional object, optionally moves a named overlay
 * canvas into camera space, turns off masking on TextFx components and waits a few frames. It then
 * renders the main camera and a UI camera into one render texture per configured resolution, reads
 * the pixels back, encodes them and writes each file on its own thread. Finally it restores the
 * canvas, the hidden object and masking. Capture targets are built from resolutionList only on the
 * first capture, and the file counter is shared with uniqueFilename.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace GalvaVik
{
    public class TakeMultiScreenshot : MonoBehaviour
    {
        [Tooltip("Directory where screenshots will be saved.")]
        public string folder;
        [Tooltip("List of Resolutions to capture. Width x Height in pixels.")]
        public List<Vector2> resolutionList = new List<Vector2>();
        [Tooltip("Will keep created objects in memory to increase speed after the first one.")]
        public bool optimizeForManyScreenshots = true;
        [Tooltip("Format to save images in (PPM and RAW are fastest).")]
        public Format format = Format.PPM;

        public GameObject dontCapture;
        public KeyCode screenshotKey;
        public bool doScreenSpaceUI = false;
        [Tooltip("Distance that the UI will be rendered from the camera in meters. Should be something small (<0.5).")]
        public float uiDistance = 0.5f;
        Canvas overlayCanvas;

        //internal optimization
        private List<ScreenshotTarget> screenShotTargets;
        /// <summary>
        /// Raised once per capture and further by uniqueFilename while a name is taken, so numbers
        /// keep growing across captures.
        /// </summary>
        private int counter = 0;
        /// <summary>
        /// Number of end-of-frame waits, letting the UI and masking changes take effect before
        /// rendering.
        /// </summary>
        public int waitFrames = 3;
        private bool captureGif;

        public enum Format { RAW, JPG, PNG, PPM };

        public void Awake()
        {
            // Keeps this capturer alive across scene loads.
            DontDestroyOnLoad(this);
        }

        void Update()
        {
            if (Input.GetKeyDown(screenshotKey))
            {
                StartCoroutine(TakeScreenShot());
            }
        }

        IEnumerator TakeScreenShot()
        {
            if(dontCapture != null)
            {
                dontCapture.SetActive(false);
            }

            // A null or empty folder stops the capture before anything is rendered or written.
            if (folder == null || folder.Length == 0)
            {
                Debug.Log(name + ": There is no Screeshot folder set!");
                yield break;
            }

            if (doScreenSpaceUI)
            {
                if(overlayCanvas == null)
                {
                    overlayCanvas = GameObject.Find("CanvasUIs - Display Space").GetComponent<Canvas>();
                }
                // Overlay canvases are not drawn by camera renders; in camera space the canvas is
                // drawn by Camera.main at planeDistance and so appears in the texture.
                overlayCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                overlayCanvas.worldCamera = Camera.main;
                overlayCanvas.planeDistance = uiDistance;
            }

            var textFxs = Object.FindObjectsOfType<TextFx.TextFxTextMeshProUGUI>();
            foreach (var textFx in textFxs)
            {
                textFx.maskable = false;
            }

            for (int i = 0; i < waitFrames; i++)
            {
                yield return new WaitForEndOfFrame();
            }
            // One step per capture; uniqueFilename may add more if names already exist.
            counter++;

            if (screenShotTargets == null)
            {
                screenShotTargets = new List<ScreenshotTarget>();
                foreach (var res in resolutionList)
                {
                    // Components are truncated, e.g. 1920.7 becomes 1920.
                    screenShotTargets.Add(new ScreenshotTarget((int)res.x, (int)res.y));
                }
            }

            Camera camera = Camera.main;
            Camera uiCamera = EvleNor.SimMainMenuSingleton.instance.uiCamera;

            foreach (var target in screenShotTargets)
            {
                camera.targetTexture = target.RenderTexture;
                camera.Render();
                // The UI camera renders second into the same texture, so whatever it draws lands
                // over the scene image.
                uiCamera.targetTexture = target.RenderTexture;
                uiCamera.Render();

                // ReadPixels reads from the active render texture, so it must be set first.
                RenderTexture.active = target.RenderTexture;
                // No Apply follows, since only the CPU-side copy is encoded below.
                target.Texture2D.ReadPixels(target.Rect, 0, 0);

                //cleanup and stay optimized
                camera.targetTexture = null;
                // Clearing targetTexture sends both cameras back to the screen.
                uiCamera.targetTexture = null;
                RenderTexture.active = null; 

                string filename = uniqueFilename(target.Width, target.Height);

                byte[] fileHeader = null;
                byte[] fileData = null;

                switch (format)
                {
                    case Format.RAW:
                        fileData = target.Texture2D.GetRawTextureData();
                        break;
                    case Format.PNG:
                        fileData = target.Texture2D.EncodeToPNG();
                        break;
                    case Format.JPG:
                        fileData = target.Texture2D.EncodeToJPG();
                        break;
                    case Format.PPM:
                        // For 1920x1080 this gives "P6\n1920 1080\n255\n", followed by binary RGB
                        // triples.
                        string headerStr = string.Format("P6\n{0} {1}\n255\n", target.Width, target.Height);
                        fileHeader = Encoding.ASCII.GetBytes(headerStr);
                        // Texture rows are stored bottom-up while PPM expects the top row first.
                        fileData = flipRows(target.Texture2D.GetRawTextureData(), target.Height);
                        break;
                }

                (new Thread(() =>
                {
                    // Create a file to write to.
                    using (FileStream fs = File.Create(filename))
                    {
                        Debug.Log("Writing to " + filename);
                        if (fileHeader != null)
                            fs.Write(fileHeader, 0, fileHeader.Length);
                        fs.Write(fileData, 0, fileData.Length);
                        fs.Close();
                    }
                })).Start();
            }


            // Frees the render textures after each capture; the targets stay in the list and
            // rebuild their textures on next access.
            if (!optimizeForManyScreenshots)
            {
                foreach (var target in screenShotTargets)
                {
                    target.Clear();
                }
            }

            if (doScreenSpaceUI)
            {
                // Returns the canvas to overlay mode after the renders.
                overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            }

            if(dontCapture != null)
            {
                dontCapture.SetActive(true);
            }

            foreach (var textFx in textFxs)
            {
                textFx.maskable = true;
            }
        }

        string uniqueFilename(int width, int height)
        {
            // The enum name lowercased is the extension, e.g. "ppm".
            string filename = string.Format("{0}/screenshot_{1}_{2}x{3}.{4}", folder, counter, width, height, format.ToString().ToLower());
            // If screenshot_3_1920x1080.ppm exists, tries 4, 5 and so on until a free name is
            // found.
            while (File.Exists(filename))
            {
                counter++;
                filename = string.Format("{0}/screenshot_{1}_{2}x{3}.{4}", folder, counter, width, height, format.ToString().ToLower());
            }
            return filename;
        }

        private static byte[] flipRows(byte[] data, int height)
        {
            // Bytes per row; e.g. RGB24 at 1920x1080 gives 6220800 / 1080 = 5760.
            int stride = data.Length / height;
            byte[] flipped = new byte[data.Length];
            for (int y = 0; y < height; y++)
            {
                // Row y is copied to row height-1-y, reversing the row order.
                System.Buffer.BlockCopy(data, y * stride, flipped, (height - 1 - y) * stride, stride);
            }
            return flipped;
        }

        IEnumerator CaptureRect()
        {
            Rect rect = new Rect(0, 0, 640, 480);
            Texture2D tex = new Texture2D(100, 100, TextureFormat.RGB24, false);
            tex.ReadPixels(rect, 0, 0);
            tex.Apply();
            byte[] bytes = tex.EncodeToPNG();
            UnityEngine.Object.Destroy(tex);
            File.WriteAllBytes(string.Format("{0}/gifTest.PNG", folder), bytes);

            return null;
        }
    }
}
