/*
 * Player roles as bit flags, with conversions between names, flag values and indexes.
 */
using System;
using UnityEngine;

namespace EvleNor
{
    public class Role
    {
        
        //to give an option of a full scenario list, or a role specific list
        [Flags] // will also create mask enum so you can use it in the inspector
        public enum roles
        {
            /// <summary>
            /// Each role has its own bit, so All is 127 and masks can combine roles.
            /// </summary>
            None = 1 << 0,
            Spectator = 1 << 1,
            Doctor = 1 << 2,
            Nurse = 1 << 3,
            Pharmacist = 1 << 4,
            Patient = 1 << 5,
            MedRep = 1 << 6,
            All = None | Spectator | Doctor | Nurse | Pharmacist | Patient | MedRep
        }

        /// <summary>
        /// Takes an index, not a flag: ToString(2) finds flag 4, which is Doctor.
        /// </summary>
        public static string ToString(int roleID)
        {
            return Enum.GetName(typeof(roles), IndexToEnum(roleID));
        }

        public static string[] GetRoles()
        {
            return Enum.GetNames(typeof(roles));
        }

        /// <summary>
        /// Matching ignores case, so "nurse" gives Nurse.
        /// </summary>
        public static roles FromString(string r)
        {
            object result = null;

            try
            {
                // try to do a case insensitive switch
                result = Enum.Parse(typeof(roles), r, true);
            }
            catch (ArgumentException e)
            {
                Debug.LogError("Role::FromString::Couldn't parse the role: " + r + ", has it been added to the list of roles in Role.cs?");
                Debug.LogException(e);
            }

            return (roles)result;
        }

        public static roles FromInt(int r)
        {
            return (roles)r;
        }

        /// <summary>
        /// Returns the bit position, e.g. "Pharmacist" is 16, which gives 4.
        /// </summary>
        public static int FromStringToIndex(string r)
        {
            int result = -1;

            try
            {
                // try to do a case insensitive switch
                result = (int)Enum.Parse(typeof(roles), r, true);
            }
            catch (ArgumentException e)
            {
                Debug.LogError("Role::FromStringToIndex::Couldn't parse the role: " + r + ", has it been added to the list of roles in Role.cs?");
                Debug.LogException(e);
            }

            return EnumToIndex(result);
        }

        /// <summary>
        /// Index 0 gives 1 (None); index 6 gives 64 (MedRep).
        /// </summary>
        public static int IndexToEnum(int index)
        {
            return 1 << index;
        }

        public static int EnumToIndex(int enu)
        {
            // Base-2 logarithm rounded: 8 gives 3, and All (127) gives about 6.99, so 7.
            return Mathf.RoundToInt((float)Math.Log(enu, 2));
        }
    }
}
