/*
 * Hides the mouse cursor and locks it to the game window as soon as the object awakes.
 */
using EvleNor;
using UnityEngine;

namespace EvleNor
{
    public class GameStart : MonoBehaviour
    {
        void Awake()
        {
            Cursor.visible = false;

            if (Screen.lockCursor == false)
            {
                Screen.lockCursor = true;
            }
        }
    }
}
