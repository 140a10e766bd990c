using UnityEngine;

namespace EvleNor
{
    public class WeaponManager : MonoBehaviour
    {
        #region PublicVariables

        /// <summary>
        /// The list of weapons should all be defined as children in the scene
        /// </summary>
        public TakeableProjectileWeapon[] weapons;

        #endregion

        #region Methods
        
        /// <summary>
        /// Find a weapon
        /// </summary>
        public TakeableProjectileWeapon GetWeapon(string name)
        {
            // Returns the first weapon whose objectName matches exactly, or null if none does.
            foreach (var weapon in weapons)
            {
                if (weapon.objectName == name)
                {
                    return weapon;
                }
            }

            return null;
        }

        #endregion
    }
}
