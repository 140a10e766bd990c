using UnityEngine;
using UnityEngine.UI;

namespace EvleNor {
  /// <summary>
  /// Lists one page of scenarios for editing or cloning, with different button prefabs for local
  /// and server copies.
  /// </summary>
  public class LoadForEditScenarioPopulator : PopulateScenarioList {

    public GameObject localScenarioItemButtonPrefab;
    public GameObject serverScenarioItemButtonPrefab;

    private ScenarioManifestItem smiToClone;
    private ScenarioManifestItem newSmiToLoad;
    private ScenarioManifestItem existingSmiToLoad;

    private string localDirectoryToDelete;

    public override void PopulateScenarios() {
      EnableScrollViewLayoutElements();
      ClearTransform();

      //loop scenarios
      int maxCount = 0;
      // Pages are zero based: with paginationLimit 10, page 2 shows items 20 to 29.
      maxCount = currentPage * paginationLimit;

      for (; maxCount < menu.filteredScenarios.Count &&
           maxCount < (currentPage + 1) * paginationLimit; maxCount++) {
        ScenarioManifestItem scenarioData = menu.filteredScenarios[maxCount];
        
        GameObject newScenarioItemButton;
        if (scenarioData.local) {
          newScenarioItemButton = Instantiate(localScenarioItemButtonPrefab,
                                              transform, false);
        } else {
          newScenarioItemButton = Instantiate(serverScenarioItemButtonPrefab,
                                              transform, false);
        }

        ScenarioManifestItem newItem = new ScenarioManifestItem();
        // The edit action loads a copy, so changes made while loading do not touch the filtered
        // list entry.
        newItem.CloneFrom(scenarioData);

        Button secondaryActionButton =
          newScenarioItemButton.transform.Find("CloneButton").GetComponent<Button>();
        Button editButton =
          newScenarioItemButton.transform.Find("EditButton").GetComponent<Button>();

        if (scenarioData.canEdit) {
          editButton.interactable = true;
          editButton.onClick.AddListener(delegate {
            Scenario.SetEditMode(true);

            // check if a local version of this scenario already exists to prompt the user appropriately
            string destination = Scenario.CalculateScenarioDirectoryPath(true,
              scenarioData.scenarioName, scenarioData.language,
              scenarioData.region);

            // if a local version already exists AND we're loading a server version of it
            if (!scenarioData.local && System.IO.Directory.Exists(destination)) {
              // store the new item in a member variable to be accessed later
              newSmiToLoad = newItem;

              // temporarily add a Scenario component to this gameObject
              Scenario tempScenario = gameObject.AddComponent<Scenario>();

              // load the metadata of the existing version in the destination directory
              // then, get the ScenarioManifestItem from it and store the path to the local dir
              // to later delete it before loading the new one
              tempScenario.LoadMetadata("",
                                        destination + "/scenario.xml");
              existingSmiToLoad = tempScenario.scenarioManifestItem;
              existingSmiToLoad.local = true;

              localDirectoryToDelete = destination;

              Menu.OpenConfirmBox("ConfirmBox/Local Edits Exist Title",
                                  "ConfirmBox/Local Edits Already Exist Message",
                                  "ConfirmBox/Load Button Label",
                                  "ConfirmBox/Overwrite Button Label",
                                  LoadExistingVersion,
                                  LoadServerVersion);

              // The confirm box callbacks run later and use the stored fields, not this component,
              // so it can be removed right away.
              Destroy(tempScenario);
            } else {
              Scenario.StartLoadingScenario(newItem);
            }
          });
        } else {
          editButton.interactable = false;
        }


        if (scenarioData.canPlay) {
          secondaryActionButton.interactable = true;
          secondaryActionButton.onClick.AddListener(delegate {
            smiToClone = scenarioData;

            NewScenarioMenu newScenarioMenu =
              Globals.MenuGameObject.GetComponent<NewScenarioMenu>();
            newScenarioMenu.SetMode(true);
            newScenarioMenu.SetScenarioName(smiToClone.scenarioName);
            newScenarioMenu.SetSmiToClone(smiToClone);
            menu.openSubMenu("NewScenarioMenu");
          });
        } else {
          secondaryActionButton.interactable = false;
        }

        SetChildText(newScenarioItemButton, "ScenarioName",
                     scenarioData.scenarioName);
        SetChildText(newScenarioItemButton, "ScenarioLang",
                     scenarioData.language);
        SetChildText(newScenarioItemButton, "ScenarioRegion",
                     scenarioData.region);
        SetChildText(newScenarioItemButton, "ScenarioVersion",
                     scenarioData.version.ToString() ?? "");
      }

      // Receives the index after the last item shown, which is where the loop stopped.
      BuildPagination(maxCount);

      // Coroutines cannot start on an inactive object.
      if (gameObject.activeInHierarchy) {
        StartCoroutine(DisableScrollViewLayoutElements());
      }
    }

    private void LoadServerVersion() {
      // delete the local directory, then actually load the scenario
      System.IO.Directory.Delete(localDirectoryToDelete, true);
      Scenario.StartLoadingScenario(newSmiToLoad);
    }

    private void LoadExistingVersion() {
      Scenario.StartLoadingScenario(existingSmiToLoad);
    }
  }
}
