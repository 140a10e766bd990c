using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// Remembers which dialog option a dialog menu button stands for.
    /// </summary>
    public class DialogOptionButtonStorer : MonoBehaviour
    {
        public DialogOption dialogOption;
    }
}
