using I2.Loc;

using UnityEngine;

namespace EvleNor.Helpers
{
    /// <summary>
    /// Returns the translation, or the last path segment of the term when no entry exists.
    /// </summary>
    public class SafeLocalize : MonoBehaviour
    {

        // safeLocalize returns a string that is mostly sane looking if the localization fails to happen for some reason.
        public static string Localize(string term)
        {
            var localizedString = LocalizationManager.GetTranslation(term);
            if (string.IsNullOrEmpty(localizedString))
            {
                Debug.LogWarning("SafeLocalize::Localize::No localization entry for " + term);
                // Without a "/", LastIndexOf gives -1, so the whole term is returned; for example,
                // "ErrorMessage/Foo" gives "Foo".
                int lastLevel = term.LastIndexOf('/') + 1;
                return term.Substring(lastLevel); // return the filename from the localization pool.
            }
            return localizedString;
        }
    }
}
