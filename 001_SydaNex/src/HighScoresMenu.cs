/*
 * Subclasses EvleNor.HighScoresMenu with open and close overrides that only pass their arguments
 * to the base class.
 */
using UnityEngine;
using EvleNor;

namespace SydaNex
{
    public class HighScoresMenu : EvleNor.HighScoresMenu
    {
        public override void open(bool playSound = true)
        {
            base.open(playSound);
        }
        public override void close(bool playSound = true, bool immediately = false)
        {
            base.close(playSound, immediately);
        }
    }
}
