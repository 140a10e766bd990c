/*
 * Heads-up display built as a menu that shows or hides its canvas; its Awake sets it to be left
 * out of the menu count.
 */
using UnityEngine;

namespace EvleNor {
  public class HUD : Menu
  {

    protected override void Awake() {
      // Set before base.Awake runs, so the flag is already in place during the base setup.
      ignoreInCount = true;
      base.Awake();
    }

    public override void open(bool playSound = true)
    {
      if (!openable)
        return;
      isOpen = true;
      if (playSound && Globals.sfxManager != null)
      {
        Globals.sfxManager.PlaySfx("MenuOpen");
      }
      if (player)
      {
        // Opening the HUD halts the player's movement, as long as a player is set.
        Menu.player.GetComponent<PlayerAnimationController>().StopMovement();
      }

      if (canvasUI != null) {
        canvasUI.SetActive(true);
      }
      Globals.sessionManager.LogAction("opened HUD", GetType().ToString());
    }
    /// <summary>
    /// Unlike open, closing ignores openable and logs no action.
    /// </summary>
    public override void close (bool playSound = true, bool immediately = false)
    {
      isOpen = false;
      if (playSound && Globals.sfxManager != null)
      {
        Globals.sfxManager.PlaySfx("MenuClose");
      }

      if (canvasUI != null) {
        canvasUI.SetActive(false);
      }
    }
  }
}
