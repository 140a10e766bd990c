/*
 * Translates an I2 term whose named parameters are given per call. A single private parameter
 * manager is registered with I2, and its tempParams are replaced just before each GetTranslation
 * call, so I2 resolves the parameters from the current call's values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNor
{
    public static class LocalizationHelper
    {
        private class LocalizationParamsManager : I2.Loc.ILocalizationParamsManager
        {
            public KeyValuePair<string, string>[] tempParams;


            public string GetParameterValue(string param)
            {
                // Linear search where the first matching key wins; a parameter with no match
                // returns null.
                for (int i = 0; i < tempParams.Length; i++)
                {
                    if (tempParams[i].Key == param)
                    {
                        return tempParams[i].Value;
                    }

                }
                return null;
            }
        }

        private static LocalizationParamsManager localizationParamManager;
        public static string GetParameterizedTranslation(string term, params KeyValuePair<string, string>[] parameters)
        {
            // The manager is created on the first call and registered with I2 whenever I2's list
            // does not hold it, alongside any managers that are already registered.
            if (localizationParamManager == null)
            {
                localizationParamManager = new LocalizationParamsManager();
            }
            if (!I2.Loc.LocalizationManager.ParamManagers.Contains(localizationParamManager))
            {
                I2.Loc.LocalizationManager.ParamManagers.Add(localizationParamManager);
            }

            // Overwritten on every call and left in place afterwards. Calling with no parameters
            // gives an empty array, which finds nothing.
            localizationParamManager.tempParams = parameters;
            return I2.Loc.LocalizationManager.GetTranslation(term, true, 0, true, true, null, null, true);
        }
    }
}
