/*
 * Lets the user browse scenarios by filtering the shared ScenarioManager.allScenarios list on
 * search text, region, rating, source, moderation state, difficulty and role. Each setter stores
 * its choice and reruns Filter. Filter reorders the shared list, rebuilds filteredScenarios and
 * has the populator redraw it from the first page. Opening requests the manifest and filters
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using EvleNor;

namespace EvleNor {
  public class LoadScenarioMenu : Menu
  {
    // Fields

    protected string selectedRegion = "All";
    protected string selectedLanguage = "All";
    /// <summary>
    /// Online-only is the starting source, so local scenarios stay hidden until the source is
    /// changed.
    /// </summary>
    protected ScenarioSource selectedSource = ScenarioSource.OnlineOnly;
    protected string searchTerm = "";

    protected int selectedRating;
    /// <summary>
    /// -1 means any difficulty. SetDifficulty shifts dropdown indices down by one, so index 0 means
    /// any and index 3 selects difficulty 2.
    /// </summary>
    protected int selectedDifficulty = -1;
    protected ModerationLevel selectedModerationLevel;
    /// <summary>
    /// 0 means any role; any other value matches role selectedRole - 1, so 2 selects role 1.
    /// </summary>
    protected int selectedRole;

    public List<ScenarioManifestItem> filteredScenarios = new List<ScenarioManifestItem>();

    public PopulateScenarioList populator;

    // Methods

    public void SetRegion(int r) {
      // An index past the end of the region list falls back to "All".
      if (RegionSettingsMenu.regions.Count > r) {
        selectedRegion = RegionSettingsMenu.regions[r];
      } else {
        selectedRegion = "All";
      }

      Filter();
    }

    public void SetLanguage(int l) {
      // The stored language code only orders the list in Filter; it never excludes a scenario.
      selectedLanguage = LocalizationManager.GetLanguageCode(RegionSettingsMenu.allLanguages[l]);
      Filter();
    }

    public void SetRating(int r) {
      selectedRating = r;
      Filter();
    }

    public void SetSource(int s) {
      if (Enum.IsDefined(typeof(ScenarioSource), s)) {
        selectedSource = (ScenarioSource) s;
        Filter();
      } else {
        // An undefined index sets OnlineOrLocal but does not rerun Filter, so the shown list is
        // unchanged until the next filter.
        selectedSource = ScenarioSource.OnlineOrLocal;
      }

    }

    // filter by words in title, description, or author
    public void SetSearchTerm(string s) {
      searchTerm = s.ToLower();
      Filter();
    }

    public void Refresh() {
      Globals.scenarioManager.GetManifest(true);
    }

    public void SetModeration(int i) {
      if (Enum.IsDefined(typeof(ModerationLevel), i)) {
        selectedModerationLevel = (ModerationLevel) i;
        Filter();
      } else {
        // As with the source, an undefined index falls back without refiltering.
        selectedModerationLevel = ModerationLevel.CurrentOrPrevious;
      }
    }

    public void SetDifficulty(int i) {
      selectedDifficulty = i - 1;
      Filter();
    }

    public void SetRole(int i) {
      selectedRole = i;
      Filter();
    }

    public void Filter() {
      filteredScenarios = new List<ScenarioManifestItem>();

      int languageCode = RegionSettingsMenu.allLanguagesCodes.IndexOf(selectedLanguage);
      // Reorders the shared list, first by language and then with playable scenarios first. The
      // LINQ sort is stable, so the language order holds within each group, and every other reader
      // of allScenarios sees this new order.
      ScenarioManager.SortScenariosByLanguage(languageCode);
      ScenarioManager.allScenarios = ScenarioManager.allScenarios.OrderByDescending(item => item.canPlay).ToList();

      // Search text matches the file name, description or authors against searchTerm, which
      // SetSearchTerm has already lowercased. The rating check passes only when the rating is
      // strictly above selectedRating, so 0 keeps ratings of 1 and up.
      foreach (ScenarioManifestItem smi in ScenarioManager.allScenarios) {
        // check if it passes the search term filter.
        bool textPasses =
          searchTerm.Trim() == "" ||
          smi.fileName.ToLower().Contains(searchTerm) ||
          smi.desc.ToLower().Contains(searchTerm) ||
          smi.authors.ToLower().Contains(searchTerm);


        // filter by region
        bool regionPasses = selectedRegion == smi.region || selectedRegion == "All";

        // filter by language
        bool languagePasses = true;

        // filter by rating
        bool ratingPasses = selectedRating < smi.rating;

        // filter by source

        bool sourcePasses = false;

        switch (selectedSource) {
          case ScenarioSource.OnlineOrLocal: {
              sourcePasses = true;
              break;
            }
          case ScenarioSource.OnlineOnly: {
              sourcePasses = !smi.local;
              break;
            }
          case ScenarioSource.LocalOnly: {
              sourcePasses = smi.local;
              break;
            }
        }

        bool moderationPasses = false;

        // Compares the latest version id with the latest moderated id. For example, latest 7 with
        // moderated 5 passes CurrentOrPrevious and PreviousOnly but fails CurrentOnly.
        switch (selectedModerationLevel) {
          case ModerationLevel.CurrentOrPrevious: {
              moderationPasses = !string.IsNullOrEmpty(smi.latest_moderated_simv_id);
              break;
            }
          case ModerationLevel.CurrentOnly: {
              moderationPasses =
                !string.IsNullOrEmpty(smi.latest_simv_id) && smi.latest_moderated_simv_id == smi.latest_simv_id;
              break;
            }
          case ModerationLevel.PreviousOnly: {
              moderationPasses = !string.IsNullOrEmpty(smi.latest_moderated_simv_id) &&
                                 smi.latest_moderated_simv_id != smi.latest_simv_id;
              break;
            }
          case ModerationLevel.UnmoderatedOnly: {
              moderationPasses = string.IsNullOrEmpty(smi.latest_moderated_simv_id);
              break;
            }
          case ModerationLevel.Everthing: {
              moderationPasses = true;
              break;
            }
        }

        bool diffuclyPasses;
        if (selectedDifficulty == -1) {
          diffuclyPasses = true;
        } else {
          diffuclyPasses = smi.difficulty == (selectedDifficulty);
        }

        bool rolePasses;
        if (selectedRole - 1 == -1) {
          rolePasses = true;
        } else {
          rolePasses = smi.role == (selectedRole - 1);
        }

        if (textPasses && regionPasses && languagePasses && ratingPasses
            && sourcePasses && moderationPasses && diffuclyPasses
            && rolePasses) {
          filteredScenarios.Add(smi);
        }
      }

      if (populator != null) {
        // Populators start listing at currentPage * paginationLimit, so resetting to page 0 keeps
        // a shorter result from landing on an empty page.
        populator.currentPage = 0;
      }
      populator?.PopulateScenarios();
    }

    public enum ScenarioSource
    {
      OnlineOrLocal = 0,
      OnlineOnly = 1,
      LocalOnly = 2
    }

    public enum ModerationLevel
    {
      CurrentOrPrevious = 0,
      CurrentOnly = 1,
      PreviousOnly = 2,
      UnmoderatedOnly = 3,
      Everthing = 4
    }

    public override void open(bool playSound = true) {
      Globals.scenarioManager.GetManifest();
      Filter();
      base.open(playSound);
    }
  }
}
