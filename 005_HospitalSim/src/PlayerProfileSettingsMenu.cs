/*
 * Subclasses EvleNor's player profile settings menu without adding or overriding any members.
 */
using UnityEngine;

namespace HospitalSim
{
    public class PlayerProfileSettingsMenu : EvleNor.PlayerProfileSettingsMenu
    {
    }
}
