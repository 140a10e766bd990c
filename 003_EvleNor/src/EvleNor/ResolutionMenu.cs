/*
 * Defines a Menu subclass that only calls the base constructor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EvleNor
{
    public class ResolutionMenu : Menu
    {
        public ResolutionMenu() : base()
        {
        }
    }
}
