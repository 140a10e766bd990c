using System.Diagnostics;
using FCG;
using EvleNor.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace EvleNor {
  /// <summary>
  /// Menu that allows you to adjust various graphics setting and save them as PlayerPrefs
  /// </summary>
  public class GraphicsSettingsMenu : SettingsMenu {

    #region StaticFields
    public static bool displayAvatar = true;
    public static bool displayFps = true;
    public static bool displayOSK;

    public static int shaderQuality = 1000;
    
    public static int maxNonCriticalNPCs = 10;
    public static int maxNonCriticalCars = 10;
    #endregion

    #region Fields
    public GameObject flyThroughCamera;
    public GameObject fpsCounter;
    public Dropdown fullScreenDropdown;

    public static GUISkin skin;

    public static float resolutionScale;
    public static int resolutionSelected;

    public static int nativeResolutionWidth;
    public static int nativeResolutionHeight;

    public static int fullScreenMode;

    // Windows on-screen keyboard
    public static Process OSK;

    protected static Coroutine lastRoutine;
    #endregion

    #region Methods

    public override void OnInit()
    {
      nativeResolutionWidth = Screen.width;
      nativeResolutionHeight = Screen.height;

      LoadPreferences();
    }

    /// <summary>
    /// Load the saved preferences and apply them
    /// </summary>
    public void LoadPreferences() {
      if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("displayAvatar")) {
        displayAvatar = int.Parse(Globals.sessionManager.GetPreference("displayAvatar")) == 1;
      }

      if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("displayFps")) {
        displayFps = int.Parse(Globals.sessionManager.GetPreference("displayFps")) == 1;
        SetDisplayFps(displayFps);
      }

      if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("displayOSK")) {
        displayOSK = int.Parse(Globals.sessionManager.GetPreference("displayOSK")) == 1;
        SetDisplayOSK(displayOSK);
      }

      if (PlayerPrefs.HasKey("shaderLOD")) {
        shaderQuality = PlayerPrefs.GetInt("shaderLOD");
        if (shaderQuality < 100) {
          shaderQuality = 100;
        }
        Shader.globalMaximumLOD = shaderQuality;
      }

      if (PlayerPrefs.HasKey("maxNPCs")) {
        maxNonCriticalNPCs = PlayerPrefs.GetInt("maxNPCs");
        SetMaxNonCriticalNPCs(maxNonCriticalNPCs);
      }

      if (PlayerPrefs.HasKey("maxCars")) {
        maxNonCriticalCars = PlayerPrefs.GetInt("maxCars");
        SetMaxNonCriticalCars(maxNonCriticalCars);
      }
      
      if (PlayerPrefs.HasKey("resolutionSelected")) {
        resolutionSelected = PlayerPrefs.GetInt("resolutionSelected");
        SetResolution(resolutionSelected);
      }

      if (PlayerPrefs.HasKey("full_screen")) {
        fullScreenMode = PlayerPrefs.GetInt("full_screen");
        SetFullScreenMode(fullScreenMode);
        fullScreenDropdown.value = fullScreenMode;
      }
    }

    public override void open(bool playSound = true) {
      if (flyThroughCamera != null) {
        // Don't show the flythrough camera in the menu
        flyThroughCamera.SetActive(false);
      }

      base.open();
    }

    public override void Save() {
        if (Globals.playerManager.avatar != null) {
          // Enable or disable the player avatar's visible state.
          foreach (SkinnedMeshRenderer avatarRenderer in
                   Globals.playerManager.avatar.GetComponentsInChildren<SkinnedMeshRenderer>()) {
            avatarRenderer.enabled = displayAvatar;
          }
        }

        // Save the preferences as strings.
        var avatarString = 0;
        if (displayAvatar) {
          avatarString = 1;
        }
        Globals.sessionManager.SavePreference(
          "displayAvatar",
          avatarString.ToString()
        );

        var fpsString = 0;
        if (displayFps) {
          fpsString = 1;
        }
        Globals.sessionManager.SavePreference(
          "displayFps",
          fpsString.ToString()
        );

        var OSKString = 0;
        if (displayOSK) {
          OSKString = 1;
        }
        Globals.sessionManager.SavePreference(
          "displayOSK",
          OSKString.ToString()
        );

        PlayerPrefs.SetInt("shaderLOD", shaderQuality);
        PlayerPrefs.SetInt("maxNPCs", maxNonCriticalNPCs);
        PlayerPrefs.SetInt("maxCars", maxNonCriticalCars);

        // apply changes
        Shader.globalMaximumLOD = shaderQuality;
    }

    /// <summary>
    /// Set the shader LOD quality (100 is the lowest known acceptable value)
    /// </summary>
    /// <param name="q"></param>
    public void SetShaderQuality(int q)
    {
      if (q < 100) {
        q = 100;
      }
      shaderQuality = q;
      Shader.globalMaximumLOD = q;
    }

    /// <summary>
    /// Set the full screen mode.
    /// 0 - fullscreen
    /// 1 - windowed
    /// Any other value is stored as 0 without changing the screen.
    /// </summary>
    /// <param name="i">screen mode to use</param>
    public void SetFullScreenMode(int i) {

      if (i == 1) {
        Screen.fullScreen = false;
      }
      else if (i == 0) {
        Screen.fullScreen = true;
      }
      else {
        i = 0;
      }

      PlayerPrefs.SetInt("full_screen", i);
    }

    /// <summary>
    /// Set the Shader LOD quality from a provided slider
    /// </summary>
    /// <param name="s"></param>
    public void SetShaderQuality(Slider s) {
      if (s != null) {
        SetShaderQuality(Mathf.RoundToInt(s.value));
      }
    }

    public void SetDisplayPlayerAvatar(bool b)
    {
      displayAvatar = b;
    }

    public void SetDisplayFps(bool b) {
      displayFps = b;
      fpsCounter?.SetActive(displayFps);
    }

    /// <summary>
    /// Set the display on the onscreen keyboard on Windows on the fly. If set to false, the keyboard will close if it is open.
    /// </summary>
    /// <param name="b">Whether or not to display the OSK.</param>
    public void SetDisplayOSK(bool b) {
      displayOSK = b;

      #if UNITY_STANDALONE_WIN
      if (displayOSK) {
        if (OSK == null) {
          OSK = Process.Start("osk.exe");
        }
      }
      else {
        if (OSK != null) {
          OSK.Kill();
          OSK = null;
        }
      }
      #endif
    }

    /// <summary>
    /// Set the maximum number of non critical NPCs allowed in the simulation.
    /// </summary>
    /// <param name="s"></param>
    public void SetMaxNonCriticalNPCs(Slider s) {
      if (s != null) {
        SetMaxNonCriticalNPCs(Mathf.RoundToInt(s.value));
      }
    }

    /// <summary>
    /// Set the maximum number of non critical NPCs allowed in the simulation.
    /// </summary>
    /// <param name="q">The maximum number of NPCs (at most 30)</param>
    public void SetMaxNonCriticalNPCs(int q) {

      if (q > 30)
        q = 30;

      maxNonCriticalNPCs = q;
    }

    public void SetMaxNonCriticalCars(Slider s) {
      if (s != null) {
        SetMaxNonCriticalCars(Mathf.RoundToInt(s.value));
      }
    }

    public void SetMaxNonCriticalCars(int q) {
      if (q > 30)
        q = 30;

      maxNonCriticalCars = q;

      if (TSTrafficSpawner.mainInstance != null) {
        TSTrafficSpawner.mainInstance.totalAmountOfCars = q;
        TSTrafficSpawner.mainInstance.amount = q;
      }

      TrafficSystem trafficSystem = FindObjectOfType<TrafficSystem>();
      if (trafficSystem != null) {
        trafficSystem.maxVehiclesWithPlayer = maxNonCriticalCars;
      }
    }

    public void SetResolutionScale(float percent) {
      if (lastRoutine != null) {
        // stop this because we have to delay each time this is called
        StopCoroutine(lastRoutine);
      }
      lastRoutine =
        StartCoroutine(DelayedActions.Float(1, DelayedSetResolutionScale, percent));
    }

    private void DelayedSetResolutionScale(float percent) {
      Debug.Log("GraphicsSettingsMenu::DelayedSetResolutionScale::Setting resolution to scale " + percent);
    }

    /// <summary>
    /// Set the desired resolution.
    /// </summary>
    /// <param name="selected">The resolution's index in the array of available resolutions.</param>
    public void SetResolution(int selected) {
      Resolution[] resolutes = Screen.resolutions;
      if (resolutes.Length > selected) {
        Screen.SetResolution(resolutes[selected].width, resolutes[selected].height, true);
        PlayerPrefs.SetInt("resolutionSelected", selected);
        GraphicsSettingsMenu.resolutionSelected = selected;
      }
    }

    #endregion
  }
}
