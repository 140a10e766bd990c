using UnityEngine;

namespace EvleNor
{
    /*
       This class contains a list of the flags for the game's supported languages.
        */
    public class FlagsLocalizationManager : MonoBehaviour
    {
        public Sprite[] flags;

        /// <summary>
        /// Set in Awake, so it stays null until some instance has woken, and the last instance to
        /// wake replaces any earlier one.
        /// </summary>
        public static FlagsLocalizationManager instance;

        private void Awake()
        {
            instance = this;
        }
    }
}
