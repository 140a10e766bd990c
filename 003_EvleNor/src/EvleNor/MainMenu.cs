/*
 * Main menu that can be dismissed, by Escape or by an invisible close button, only once the
 * current scenario reports that it is ready.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvleNor {
  public class MainMenu : Menu {
    [SerializeField]
    private Button invisibleCloseButton;

    private void Awake() {
      base.Awake();

      invisibleCloseButton.onClick.AddListener(delegate {
        if (Globals.scenario.ready) {
          close(true, false);
        }
      });
    }

    private void Update() {
      if (isOpen && Globals.scenario.ready && Input.GetKeyDown(KeyCode.Escape)) {
        close();
      }

      base.Update();
    }
  }
}
