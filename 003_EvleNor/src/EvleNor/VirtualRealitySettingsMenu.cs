/*
 * Keeps three static flags (Oculus VR, Leap and Leap desk mode) in step with the session manager's
 * stored preferences. It applies the VR choice to the XR settings and to the mouse-look axes. On
 * start it loads the stored values and saves them straight back. A mapped button recentres XR
 * tracking at any time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Settings menu for managing key game modes to do with virtual reality and motion control.
    /// </summary>
    public class VirtualRealitySettingsMenu : SettingsMenu
    {
        public static bool oculusVR;
        public static bool leap;
        public static bool leapDesk;

        public GameObject ovrCameraController;
        public GameObject leapController;
        public GameObject leapVRController;
        public GameObject cameraObject;

        private void Update()
        {
            if (Input.GetButtonDown("Reset OculusVR Orientation"))
            {
                UnityEngine.XR.InputTracking.Recenter();
            }
        }

        public override void OnInit()
        {
            LoadPreferences();
            // Saving right after loading writes 0 for any missing key and applies the XR and
            // mouse-look state for the loaded values.
            Save();
        }

        /// <summary>
        /// We're overriding the default Start function here to make sure preferences are loaded when appropriate.
        /// </summary>
        protected override void Start()
        {
            OnInit();
        }

        public void LoadPreferences()
        {
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("OculusVR"))
            {
                // Only a stored 1 sets the flag; any other number leaves oculusVR as it was.
                // int.Parse throws on non-numeric text.
                if (int.Parse(Globals.sessionManager.GetPreference("OculusVR")) == 1)
                {
                    oculusVR = true;
                }
            }
            else
            {
                oculusVR = false;
            }

            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("UseLeap"))
            {
                // When the key is missing, leap keeps its current static value.
                leap = int.Parse(Globals.sessionManager.GetPreference("UseLeap")) == 1;
            }

            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("UseLeapDesk"))
            {
                leapDesk = int.Parse(Globals.sessionManager.GetPreference("UseLeapDesk")) == 1;
            }
        }

        public override void Save()
        {

            int val = 0;
            if (oculusVR)
            {
                val = 1;
                // VR mode also turns head bob off.
                ControlSettingsMenu.headBob = false;
            }
            Globals.sessionManager.SavePreference("OculusVR", val.ToString());

            int val2 = 0;
            if (leap)
            {
                val2 = 1;
            }
            Globals.sessionManager.SavePreference("UseLeap", val2.ToString());

            int val3 = 0;
            if (leapDesk)
            {
                val3 = 1;
            }
            Globals.sessionManager.SavePreference("UseLeapDesk", val3.ToString());

            // XR rendering follows the flag, so saving with oculusVR false switches XR off.
            UnityEngine.XR.XRSettings.enabled = oculusVR;
            if (oculusVR)
            {
                // In VR, mouse look is limited to horizontal rotation and the main camera's local
                // rotation is reset to identity.
                DisableableMouseLook.axes = DisableableMouseLook.RotationAxes.MouseX;
                if (Camera.main != null)
                {
                    Camera.main.transform.localRotation = Quaternion.identity;
                }
            }
            else
            {
                DisableableMouseLook.axes = DisableableMouseLook.RotationAxes.MouseXAndY;
            }
        }
    }
}
