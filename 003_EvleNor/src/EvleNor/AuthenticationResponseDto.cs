/*
 * Holds the JSON reply of the login requests. Unity's JsonUtility fills the public fields, so each
 * field name must match its JSON key exactly.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace EvleNor {
    [Serializable]
    public class AuthenticationResponseDto
    {
        public string session_id;
        public string player_id;
        public Preference[] preferences;
        public string username;
        [CanBeNull]
        public string password;
        [CanBeNull]
        public string email_address;
        public bool confirmed_email;
        public int formsVersion;
        public bool is_free_trial;

        /// <summary>
        /// Turns empty strings for email_address and password into null, so callers need only a
        /// null check. If JsonUtility returns null, that null is returned unchanged.
        /// </summary>
        public static AuthenticationResponseDto FromJson(string json)
        {
            var responseDto = JsonUtility.FromJson<AuthenticationResponseDto>(json);
            if (responseDto != null)
            {
                if (string.IsNullOrEmpty(responseDto.email_address))
                {
                    responseDto.email_address = null;
                }

                if (string.IsNullOrEmpty(responseDto.password))
                {
                    responseDto.password = null;
                }
            }

            return responseDto;
        }
    }
}
