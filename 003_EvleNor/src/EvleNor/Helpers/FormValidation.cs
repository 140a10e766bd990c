using I2.Loc;

using System.Globalization;
using System.Text.RegularExpressions;

namespace EvleNor.Helpers
{
    /// <summary>
    /// Validators for form fields. They show an error menu on bad input and return whether the
    /// input is valid.
    /// </summary>
    public class FormValidation
    {
        // Try to parse a string as a float. If it fails, display an error menu if appropriate.
        // Return a bool indicating success or failure

        public static bool ValidateAsFloat(string s, out float f, float min = float.MinValue, float max = float.MaxValue)
        {

            // A lone "-" is accepted as 0 when negatives are allowed, so the user can keep typing
            // a negative number.
            if (s == "-" && min < 0f)
            {
                f = 0f;
                return true;
            } //This string is valid, put it into the box. It'll fail later due to the 0 if it isn't noted as interminable

            // An empty string counts as valid and yields 0.
            if (s == "")
            {
                f = 0f;
            }
            else
            {
                f = 0f;
                // Parsing uses en-AU rules, so "1.5" parses and "1,5" does not, whatever the
                // device locale.
                CultureInfo ci = CultureInfo.CreateSpecificCulture("en-AU");
                bool result = float.TryParse(s, NumberStyles.Float, ci, out f);

                if (!result)
                {
                    Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Must enter a decimal value"), "Error", true);
                }

                // After a failed parse f is 0, so a min above 0 adds a range error on top of the
                // parse error.
                if ((result && f > max) || f < min)
                {
                    // The range text is joined to the key before localizing. The whole string is
                    // then looked up as a term, and it will most likely fall back to the text
                    // after the last "/".
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Value outside accepted range" + "\nMust be between " + min + " and " + max + "."));
                    return false;
                }

                return result;
            }

            return true;
        }


        // Try to parse a string as an int. If it fails, display an error menu if appropriate.
        // Return a bool indicating success or failure

        public static bool ValidateAsInt(string s, out int i, int min = int.MinValue, int max = int.MaxValue)
        {

            if (s == "-" && min < 0)
            {
                i = 0;
                return true;
            } //This string is valid, put it into the box. It'll fail later due to the 0 if it isn't noted as interminable

            if (s == "")
            {
                i = 0;
            }
            else
            {
                i = 0;
                CultureInfo ci = CultureInfo.CreateSpecificCulture("en-AU");
                // A string outside the int range fails the parse, and that is reported as a
                // non-integer entry.
                bool result = int.TryParse(s, NumberStyles.Integer, ci, out i);

                if (!result)
                {
                    Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Must enter integer value"), "Error", true);
                }

                if ((result && i > max) || i < min)
                {
                    Menu.DisplayErrorMessage(SafeLocalize.Localize("ErrorMessage/Value outside accepted range" + "\nMust be between " + min + " and " + max + "."));
                    return false;
                }

                return result;
            }

            return true;
        }


        // Try to see if this string is alphanumeric with spaces and dashes and stuff
        // Return a bool success or failure

        public static bool ValidateAsAlphaNumSpaces(string s)
        {
            // The match must start at index 0 and cover the whole string. An empty string fails
            // because the match needs at least one character.
            string rgx = @"^([-a-zA-Z0-9_\s])+";
            bool match = (new Regex(rgx)).Match(s).Value == s;
            return match;
        }

        // Try to see if this string is a valid filename (nonempty and contains none of /?:&\*"<>)
        public static bool ValidateAsFilename(string s)
        {
            // The brackets make a character class, so "(", ")", "!" and "|" are rejected along
            // with the listed characters.
            string rgx = @"^([^(?!/|\\|:|\*|\?|""|<|>|\|)]+)$";
            bool match = s != "" && (new Regex(rgx)).Match(s).Value == s;
            return match;
        }
    }
}
