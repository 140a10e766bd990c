/*
 * Extends EvleNor.MainMenu. On Start it registers itself as Menu.mainMenu, and on enable it
 * subscribes to scene loads so it can look up a spectator spawn point. It also provides UI
 * handlers to quit, to open the new-scenario menu, and to open the scenario editor list;
 * free-trial sessions get a purchase prompt instead of the editor list.
 */
using UnityEngine;
using UnityEngine.UI;
using EvleNor;
using I2.Loc;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace SydaNex
{
    public class MainMenu : EvleNor.MainMenu
    {
        private GameObject spawnPoint;

        protected override void Start()
        {
            // Save the reference to the MainMenu in this gameobject
            base.Start();
            // Set after base.Start, so Menu.mainMenu points at this instance only once base setup
            // has run.
            Menu.mainMenu = this;
        }

        protected override void OnEnable()
        {
            SceneManager.sceneLoaded += SceneLoaded;
            base.OnEnable();
        }

        public void Quit()
        {
            Application.Quit();
        }

        void SceneLoaded(Scene s, LoadSceneMode m)
        {
            // The exact type check means subclasses of MainMenu skip the lookup. Once a spawn
            // point is stored, later scene loads keep it and do not search again.
            if (GetType() == typeof(MainMenu) && spawnPoint == null)
            {
                spawnPoint = GameObject.Find("Spectator Spawn Point");

                if (spawnPoint == null)
                {
                    Debug.Log("MainMenu::No 'Spectator Spawn Point' object found in this scene (" + SceneManager.GetActiveScene().name + "). Cannot spawn player.");
                }
            }
        }

        [UsedImplicitly]
        public void CreateNewScenario()
        {
            openSubMenu("NewScenarioMenu");
            // The sub menu is opened first, then SetMode(false) is called on the NewScenarioMenu
            // component of Globals.MenuGameObject.
            Globals.MenuGameObject.GetComponent<EvleNor.NewScenarioMenu>().SetMode(false);
        }

        public Button EditScenarioButton;
        public void OpenEditScenarioMenu()
        {
            if (Globals.sessionManager.isFreeTrial)
            {
                // Confirming calls BuyNow on this object's PleaseBuyMenu; cancelling runs an empty
                // handler, so nothing happens.
                Menu.OpenConfirmBox(
                    "ConfirmBox/Paid only",
                    "ConfirmBox/Only paid users can access the scenario editor",
                    "ConfirmBox/Buy now",
                    "Menus/Generic/Cancel",
                    delegate ()
                    {
                        GetComponent<PleaseBuyMenu>().BuyNow();
                    },
                    delegate ()
                    {

                    }
                );
            } else
            {
                openSubMenu("LoadForEditScenarioMenu");
            }
        }
    }
}
