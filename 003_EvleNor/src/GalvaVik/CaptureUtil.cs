/*
 * Hides screen-space overlay canvases with one key and swaps rendering between a camera found
 * under this object and the scene's MainCamera-tagged camera with another. The canvas list is
 * gathered on the first UI key press while it is empty and is kept from then on, so canvases
 * created later are not toggled. The main camera is likewise looked up once and cached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaVik
{
    public class CaptureUtil : MonoBehaviour
    {
        private List<Canvas> overlays = new List<Canvas>();
        /// <summary>
        /// Starts true, so the first ToggleUI call disables the canvases.
        /// </summary>
        private bool uiToggle = true;
        /// <summary>
        /// Starts false, so the first SwitchCamera call enables the child camera and disables the
        /// main one.
        /// </summary>
        bool cameraToggle = false;

        public KeyCode toggleUI = KeyCode.F11;
        public KeyCode toggleCamera = KeyCode.F10;

        Camera promoCamera;
        Camera mainCamera;
        
        void Awake()
        {
            // GetComponentInChildren also checks this object itself and returns the first camera
            // it finds.
            promoCamera = gameObject.GetComponentInChildren<Camera>();
        }

        void FindCanvas()
        {
            Canvas[] canvases = Object.FindObjectsOfType<Canvas>();
            foreach (var canvas in canvases)
            {
                // Camera-space and world-space canvases are left alone.
                if(canvas.renderMode == RenderMode.ScreenSpaceOverlay)//only get non-world ui
                {
                    overlays.Add(canvas);
                }
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(toggleUI))
            {
                if(overlays.Count < 1)
                {
                    FindCanvas();
                }
                ToggleUI();
            }
            if (Input.GetKeyDown(toggleCamera))
            {
                if (mainCamera == null)
                {
                    mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
                }
                SwitchCamera();
            }
        }

        public void ToggleUI()
        {
            uiToggle = !uiToggle;
            foreach (var canvas in overlays)
            {
                canvas.enabled = uiToggle;
            }
        }

        public void SwitchCamera()
        {
            cameraToggle = !cameraToggle;
            promoCamera.enabled = cameraToggle;
            mainCamera.enabled = !cameraToggle;
        }
    }
}
