/*
 * Shows the high scores of one scenario, fetched from the web server one page at a time and
 * optionally narrowed to one scenario version. Opening the menu builds a cached list of scenario
 * names and sends a request only when the chosen scenario index has changed since the last
 * request, while RefreshScores always sends one. ReportScoresReceived fills the board from the
 * request's results and, while checkVersions is set, rebuilds the versions dropdown from those
 * same results.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor {
  public class HighScoresMenu : Menu
  {
    // Fields

    public ScenarioManifestItem selectedScenario;
    protected int selectedScenarioIndex;
    protected Vector2 scoreScrollPosition = Vector2.zero;

    /// <summary>
    /// Starts at -1 so the first open differs from selectedScenarioIndex, which defaults to 0, and
    /// sends a request.
    /// </summary>
    protected int oldSelectedScenarioIndex = -1;

    /// <summary>
    /// Empty until a version is picked from the dropdown; ReportChosenScenario clears it again when
    /// the scenario changes.
    /// </summary>
    protected string version = "";

    protected int currentPage = 1;
    public int resultsPerPage = 10;

    protected GetScoresRequest getScoresRequest;

    protected string[] scenarioNames;
    public ScoreBoardPopulator scoreBoardPopulator;
    public Dropdown versionsDropdown;

    /// <summary>
    /// True while the versions dropdown should be rebuilt from the next results; picking a version
    /// turns it off so the chosen list stays in place.
    /// </summary>
    protected bool checkVersions = true;


    /// <summary>
    /// Sets the version used the next time the scores are requested.
    /// </summary>
    /// <param name="v"></param>
    public void ReportVersion(int v) {
      // v indexes the dropdown's current options, so it must be below their count.
      checkVersions = false;
      if (versionsDropdown != null) {
        // Get dropdown string value & compare to versions.

        version = versionsDropdown.options[v].text;
      }
      else {
        Debug.LogError("HighScoresMenu::No versionsDropdown set.");
      }
    }

    [UsedImplicitly]
    public void RefreshScores() {

      // Get selected scenario name & send in request.
      getScoresRequest = GetScoresRequest.Create(Globals.webserverManager.ApiCallBaseUrl,
                                                 Globals.webserverManager.simulationID,
                                                 scenarioNames[selectedScenarioIndex],
                                                 version,
                                                 resultsPerPage,
                                                 currentPage,
                                                 this);
      // Reads scenarioNames, which only open fills, so at least one open with scenarios present
      // must come first.
      WebserverManager.RunWebRequest(getScoresRequest);
    }

    public void ReportScoresReceived() {

      if (scoreBoardPopulator != null) {
        scoreBoardPopulator.PopulateBoard(getScoresRequest.highScores);

        // Populate scenario versions dropdown with list of scenario versions.
        if (checkVersions && versionsDropdown != null) {
          versionsDropdown.ClearOptions();
          // Keeps each distinct version in the order it first appears, so results with versions 2,
          // 1, 2 give the options 2 and 1. Only versions found on the current page of results are
          // listed.
          foreach (HighScore hs in getScoresRequest.highScores) {
            bool isNew = true;
            for (int i = 0; i < versionsDropdown.options.Count; i++) {
              if (versionsDropdown.options[i].text == hs.scenario_version) {
                isNew = false;
              }
            }

            if (isNew) {
              versionsDropdown.options.Add(new Dropdown.OptionData(hs.scenario_version));
            }
          }
        }
      }
    }

    public void ReportChosenScenario(int index) {
      selectedScenarioIndex = index;
      version = "";
      checkVersions = true;
    }

    public override void open(bool playSound = true) {
      if (ScenarioManager.allScenarios.Count > 0) {
        // Create array of names for dropdown.
        if (scenarioNames == null) {
          // Built once; scenarios added to allScenarios after this are not picked up.
          scenarioNames = new string[ScenarioManager.allScenarios.Count];
          int i = 0;
          foreach (ScenarioManifestItem smi in ScenarioManager.allScenarios) {
            scenarioNames[i] = smi.scenarioName;
            i++;
          }
        }

        if (oldSelectedScenarioIndex != selectedScenarioIndex) {
          oldSelectedScenarioIndex = selectedScenarioIndex;

          // Get selected scenario name & send in request.
          getScoresRequest = GetScoresRequest.Create(Globals.webserverManager.ApiCallBaseUrl,
                                                     Globals.webserverManager.simulationID,
                                                     scenarioNames[selectedScenarioIndex],
                                                     version,
                                                     resultsPerPage,
                                                     currentPage,
                                                     this);
          WebserverManager.RunWebRequest(getScoresRequest);
        }
      }
      base.open(playSound);
    }

    public override void close(bool playSound = true, bool immediately = false) {
      base.close(playSound, immediately);
    }
  }
}
