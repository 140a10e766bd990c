/*
 * Expands prescription-style shorthand (dose counts, fractions, intervals, timing codes and label
 * codes) into longer text through one shared static dictionary. LoadAbbreviations must run first:
 * it rebuilds the dictionary, and each entry holds the short key plus the text
 * SafeLocalize.Localize returned for a key under "Instructions/Abbreviations/" at that moment.
 * ReplaceAbbreviation then takes a single word, tries it in upper case and then in lower case
 * against the dictionary, and returns the stored long text, or the word unchanged. Before any
 * load, the dictionary is empty and every word passes through as is.
 */
using EvleNor.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace SydaNex
{
    /// <summary>
    /// One abbreviation entry: a short form, its expansion and a plural flag. Because it derives
    /// from ScriptableObject, the loader builds instances with CreateInstance and fills them
    /// through SetParameters rather than through the constructor.
    /// </summary>
    public class LatinAbbrev : ScriptableObject
    {
        /// <summary>
        /// Short form as written in the source text; in every entry LoadAbbreviations creates, this
        /// repeats the dictionary key exactly, including case and any trailing dot.
        /// </summary>
        public string sh_word;
        /// <summary>
        /// Expanded text stored when the entry was built; ReplaceAbbreviation returns this field
        /// and nothing else from the entry.
        /// </summary>
        public string lo_word;
        /// <summary>
        /// Marks whether the expansion counts more than one, for example false for "1" and true for
        /// "2" and "1-2"; ReplaceAbbreviation does not read it.
        /// </summary>
        public bool plural;

        /// <summary>
        /// Assigns the three fields directly from its arguments in the same order SetParameters
        /// uses: short form, long form, plural.
        /// </summary>
        public LatinAbbrev(string sh, string lo, bool plu)
        {
            sh_word = sh;
            lo_word = lo;
            plural = plu;
        }

        /// <summary>
        /// Sets the same three fields as the constructor and returns this same instance, so a call
        /// can be chained straight onto CreateInstance&lt;LatinAbbrev&gt;() and the result passed
        /// to Dictionary.Add in one expression.
        /// </summary>
        public LatinAbbrev SetParameters(string sh, string lo, bool plu)
        {
            sh_word = sh;
            lo_word = lo;
            plural = plu;
            return this;
        }

        /// <summary>
        /// Shared lookup table keyed by short form with the default case-sensitive string comparer,
        /// so a key is only reachable by ReplaceAbbreviation if it is entirely upper case or
        /// entirely lower case (digits and symbols have no case). It starts empty and
        /// LoadAbbreviations swaps in a freshly filled instance.
        /// </summary>
        public static Dictionary<string, LatinAbbrev> abbreviations = new Dictionary<string, LatinAbbrev>();

        /// <summary>
        /// Matches the whole word against the keys, not a substring, so "BD," with a trailing comma
        /// or "WKS" looked up as "WK" will not match; only an exact key does. A null word throws at
        /// the first ToUpper call, and the parameterless ToUpper and ToLower use the current
        /// culture's casing rules.
        /// </summary>
        public static string ReplaceAbbreviation(string word)
        {
            // Default result is the input itself, so an unknown word or any lookup against the
            // still-empty table before LoadAbbreviations returns exactly what came in.
            string ret = word;
            // Upper case is tried first because most keys are upper case; for example "bd" becomes
            // "BD", is found, and returns the text stored for "TWICE a day". Input that is already
            // a digit key such as "1/2h" becomes "1/2H" and matches here too.
            if (abbreviations.ContainsKey(word.ToUpper()))
            {
                ret = abbreviations[word.ToUpper()].lo_word;
            }
            else if (abbreviations.ContainsKey(word.ToLower()))
            {
                // Reached only when the upper-case form is absent; this serves the lower-case keys
                // such as "m", "n", "noon", "qid" and "tds". For example "TDS" misses as "TDS",
                // then "tds" matches and yields the "THREE times a day" text.
                ret = abbreviations[word.ToLower()].lo_word;
            }
            // The return value is either the original word or a stored long form; when a word
            // matches, its plural flag is not returned.
            return ret;
        }

        /// <summary>
        /// Rebuilds the whole table. The expansions are fixed to whatever SafeLocalize.Localize
        /// returns during this call, so text for a different result later needs another call to
        /// this method. Dictionary.Add throws ArgumentException if the same key appears twice, so
        /// any new entry must use a key not already listed below.
        /// </summary>
        public static void LoadAbbreviations()
        {
            Debug.Log("LatinAbbrev::LoadAbbreviations::Loading abbreviations...");
            // A new dictionary rather than adding to the old one means a second call starts from
            // empty and does not hit duplicate-key exceptions on Add. Callers already holding the
            // previous table keep their reference to it.
            abbreviations= new Dictionary<string, LatinAbbrev>();
            // Each line creates a fresh instance, fills it through the chained SetParameters, and
            // adds it under the same string that is passed as its short form.
            abbreviations.Add(".5", CreateInstance<LatinAbbrev>().SetParameters(".5", SafeLocalize.Localize("Instructions/Abbreviations/HALF a"),false));
            abbreviations.Add(".5-1", CreateInstance<LatinAbbrev>().SetParameters(".5-1",SafeLocalize.Localize("Instructions/Abbreviations/HALF to ONE"),false));
            // "0.5" and ".5" are separate keys because lookup is an exact string match, but both
            // point to the same localization key, as "1/2" does further down.
            abbreviations.Add("0.5", CreateInstance<LatinAbbrev>().SetParameters("0.5",SafeLocalize.Localize("Instructions/Abbreviations/HALF a"),false));
            abbreviations.Add("0.5-1", CreateInstance<LatinAbbrev>().SetParameters("0.5-1",SafeLocalize.Localize("Instructions/Abbreviations/HALF to ONE"),false));
            // The single-unit entries here are flagged non-plural while counts above one are
            // flagged plural, so "1" and "1-2" differ only in the count and that flag.
            abbreviations.Add("1", CreateInstance<LatinAbbrev>().SetParameters("1",SafeLocalize.Localize("Instructions/Abbreviations/ONE"),false));
            abbreviations.Add("1-2", CreateInstance<LatinAbbrev>().SetParameters("1-2",SafeLocalize.Localize("Instructions/Abbreviations/ONE to TWO"),true));
            abbreviations.Add("1-3", CreateInstance<LatinAbbrev>().SetParameters("1-3",SafeLocalize.Localize("Instructions/Abbreviations/ONE to THREE"),true));
            // The trailing-dot variants are distinct keys from their plain forms: "1-3" uses the
            // spelled-out "ONE to THREE" key, while "1-3." uses the "1 to 3" key.
            abbreviations.Add("1-3.", CreateInstance<LatinAbbrev>().SetParameters("1-3.",SafeLocalize.Localize("Instructions/Abbreviations/1 to 3"),true));
            abbreviations.Add("1-4", CreateInstance<LatinAbbrev>().SetParameters("1-4",SafeLocalize.Localize("Instructions/Abbreviations/ONE to FOUR"),true));
            abbreviations.Add("1-4.", CreateInstance<LatinAbbrev>().SetParameters("1-4.",SafeLocalize.Localize("Instructions/Abbreviations/1 to 4"),true));
            // A word "1." reaches this entry only if the trailing dot was kept on the word passed
            // in; "1" without a dot takes the "ONE" entry instead.
            abbreviations.Add("1.", CreateInstance<LatinAbbrev>().SetParameters("1.",SafeLocalize.Localize("Instructions/Abbreviations/1"),false));
            abbreviations.Add("1.5", CreateInstance<LatinAbbrev>().SetParameters("1.5",SafeLocalize.Localize("Instructions/Abbreviations/ONE and a HALF"),true));
            abbreviations.Add("1.5.", CreateInstance<LatinAbbrev>().SetParameters("1.5.",SafeLocalize.Localize("Instructions/Abbreviations/1.5"),true));
            // Fraction forms with a slash sit alongside decimal forms; "1/2-1" shares its
            // localization key with ".5-1" and "0.5-1".
            abbreviations.Add("1/2", CreateInstance<LatinAbbrev>().SetParameters("1/2",SafeLocalize.Localize("Instructions/Abbreviations/HALF a"),false));
            abbreviations.Add("1/2-1", CreateInstance<LatinAbbrev>().SetParameters("1/2-1",SafeLocalize.Localize("Instructions/Abbreviations/HALF to ONE"),false));
            abbreviations.Add("1/2.", CreateInstance<LatinAbbrev>().SetParameters("1/2.",SafeLocalize.Localize("Instructions/Abbreviations/1/2"),false));
            // Keys ending in "H" mix digits with one letter, so both "1/2h" and "1/2H" match
            // through the upper-case branch.
            abbreviations.Add("1/2H", CreateInstance<LatinAbbrev>().SetParameters("1/2H",SafeLocalize.Localize("Instructions/Abbreviations/half hour"),false));
            abbreviations.Add("1/3", CreateInstance<LatinAbbrev>().SetParameters("1/3",SafeLocalize.Localize("Instructions/Abbreviations/ONE THIRD of a"),false));
            abbreviations.Add("1/3.", CreateInstance<LatinAbbrev>().SetParameters("1/3.",SafeLocalize.Localize("Instructions/Abbreviations/1/3"),false));
            abbreviations.Add("1/4", CreateInstance<LatinAbbrev>().SetParameters("1/4",SafeLocalize.Localize("Instructions/Abbreviations/one quarter"),false));
            abbreviations.Add("1/4.", CreateInstance<LatinAbbrev>().SetParameters("1/4.",SafeLocalize.Localize("Instructions/Abbreviations/1/4"),false));
            abbreviations.Add("10", CreateInstance<LatinAbbrev>().SetParameters("10",SafeLocalize.Localize("Instructions/Abbreviations/TEN"),true));
            abbreviations.Add("10.", CreateInstance<LatinAbbrev>().SetParameters("10.",SafeLocalize.Localize("Instructions/Abbreviations/10"),true));
            abbreviations.Add("100", CreateInstance<LatinAbbrev>().SetParameters("100",SafeLocalize.Localize("Instructions/Abbreviations/ONE HUNDRED"),true));
            abbreviations.Add("11", CreateInstance<LatinAbbrev>().SetParameters("11",SafeLocalize.Localize("Instructions/Abbreviations/ELEVEN"),true));
            // "11/2" is matched as a whole word and mapped to the same key as "1.5", so it never
            // collides with "11", which has its own entry for the number eleven.
            abbreviations.Add("11/2", CreateInstance<LatinAbbrev>().SetParameters("11/2",SafeLocalize.Localize("Instructions/Abbreviations/ONE and a HALF"),true));
            abbreviations.Add("12", CreateInstance<LatinAbbrev>().SetParameters("12",SafeLocalize.Localize("Instructions/Abbreviations/TWELVE"),true));
            abbreviations.Add("12H", CreateInstance<LatinAbbrev>().SetParameters("12H",SafeLocalize.Localize("Instructions/Abbreviations/ONE to TWO hourly"),false));
            abbreviations.Add("13", CreateInstance<LatinAbbrev>().SetParameters("13",SafeLocalize.Localize("Instructions/Abbreviations/THIRTEEN"),true));
            abbreviations.Add("14", CreateInstance<LatinAbbrev>().SetParameters("14",SafeLocalize.Localize("Instructions/Abbreviations/FOURTEEN"),true));
            abbreviations.Add("15", CreateInstance<LatinAbbrev>().SetParameters("15",SafeLocalize.Localize("Instructions/Abbreviations/FIFTEEN"),true));
            // Letters after the number, as in "15AC", are upper case so that lower-case input like
            // "15ac" still matches after ToUpper.
            abbreviations.Add("15AC", CreateInstance<LatinAbbrev>().SetParameters("15AC",SafeLocalize.Localize("Instructions/Abbreviations/15 minutes before food"),false));
            abbreviations.Add("16", CreateInstance<LatinAbbrev>().SetParameters("16",SafeLocalize.Localize("Instructions/Abbreviations/SIXTEEN"),true));
            abbreviations.Add("17", CreateInstance<LatinAbbrev>().SetParameters("17",SafeLocalize.Localize("Instructions/Abbreviations/SEVENTEEN"),true));
            abbreviations.Add("18", CreateInstance<LatinAbbrev>().SetParameters("18",SafeLocalize.Localize("Instructions/Abbreviations/EIGHTEEN"),true));
            abbreviations.Add("19", CreateInstance<LatinAbbrev>().SetParameters("19",SafeLocalize.Localize("Instructions/Abbreviations/NINETEEN"),true));
            abbreviations.Add("1H", CreateInstance<LatinAbbrev>().SetParameters("1H",SafeLocalize.Localize("Instructions/Abbreviations/ONE hourly"),false));
            abbreviations.Add("2", CreateInstance<LatinAbbrev>().SetParameters("2",SafeLocalize.Localize("Instructions/Abbreviations/TWO"),true));
            abbreviations.Add("2-3", CreateInstance<LatinAbbrev>().SetParameters("2-3",SafeLocalize.Localize("Instructions/Abbreviations/TWO to THREE"),true));
            abbreviations.Add("2-3.", CreateInstance<LatinAbbrev>().SetParameters("2-3.",SafeLocalize.Localize("Instructions/Abbreviations/2-3"),true));
            // "2-3H" and "23H" below are two spellings mapped to one localization key; both need
            // their own line because lookup does no normalising of hyphens.
            abbreviations.Add("2-3H", CreateInstance<LatinAbbrev>().SetParameters("2-3H",SafeLocalize.Localize("Instructions/Abbreviations/TWO to THREE hourly"),false));
            abbreviations.Add("2.", CreateInstance<LatinAbbrev>().SetParameters("2.",SafeLocalize.Localize("Instructions/Abbreviations/2"),true));
            abbreviations.Add("2.5", CreateInstance<LatinAbbrev>().SetParameters("2.5",SafeLocalize.Localize("Instructions/Abbreviations/TWO and a HALF"),true));
            abbreviations.Add("2.5.", CreateInstance<LatinAbbrev>().SetParameters("2.5.",SafeLocalize.Localize("Instructions/Abbreviations/2.5"),true));
            abbreviations.Add("20", CreateInstance<LatinAbbrev>().SetParameters("20",SafeLocalize.Localize("Instructions/Abbreviations/TWENTY"),true));
            abbreviations.Add("21/2", CreateInstance<LatinAbbrev>().SetParameters("21/2",SafeLocalize.Localize("Instructions/Abbreviations/TWO and a HALF"),true));
            abbreviations.Add("23H", CreateInstance<LatinAbbrev>().SetParameters("23H",SafeLocalize.Localize("Instructions/Abbreviations/TWO to THREE hourly"),false));
            abbreviations.Add("25", CreateInstance<LatinAbbrev>().SetParameters("25",SafeLocalize.Localize("Instructions/Abbreviations/TWENTY-FIVE"),true));
            abbreviations.Add("2H", CreateInstance<LatinAbbrev>().SetParameters("2H",SafeLocalize.Localize("Instructions/Abbreviations/TWO hourly"),false));
            // Ordinal forms such as "2ND", "3RD" and "4TH" are upper-case keys, so "2nd" as
            // written in input matches through ToUpper.
            abbreviations.Add("2ND", CreateInstance<LatinAbbrev>().SetParameters("2ND",SafeLocalize.Localize("Instructions/Abbreviations/second"),false));
            abbreviations.Add("3", CreateInstance<LatinAbbrev>().SetParameters("3",SafeLocalize.Localize("Instructions/Abbreviations/THREE"),true));
            abbreviations.Add("3-4", CreateInstance<LatinAbbrev>().SetParameters("3-4",SafeLocalize.Localize("Instructions/Abbreviations/THREE to FOUR"),true));
            abbreviations.Add("3-4.", CreateInstance<LatinAbbrev>().SetParameters("3-4.",SafeLocalize.Localize("Instructions/Abbreviations/3 to 4"),true));
            abbreviations.Add("3-4H", CreateInstance<LatinAbbrev>().SetParameters("3-4H",SafeLocalize.Localize("Instructions/Abbreviations/THREE to FOUR hourly"),false));
            abbreviations.Add("3.", CreateInstance<LatinAbbrev>().SetParameters("3.",SafeLocalize.Localize("Instructions/Abbreviations/3"),true));
            abbreviations.Add("3.5", CreateInstance<LatinAbbrev>().SetParameters("3.5",SafeLocalize.Localize("Instructions/Abbreviations/THREE and a HALF"),false));
            abbreviations.Add("3.5.", CreateInstance<LatinAbbrev>().SetParameters("3.5.",SafeLocalize.Localize("Instructions/Abbreviations/3.5"),true));
            abbreviations.Add("3/4", CreateInstance<LatinAbbrev>().SetParameters("3/4",SafeLocalize.Localize("Instructions/Abbreviations/three QUARTERS of a"),false));
            abbreviations.Add("3/4.", CreateInstance<LatinAbbrev>().SetParameters("3/4.",SafeLocalize.Localize("Instructions/Abbreviations/3/4"),false));
            abbreviations.Add("30", CreateInstance<LatinAbbrev>().SetParameters("30",SafeLocalize.Localize("Instructions/Abbreviations/THIRTY"),true));
            abbreviations.Add("30AC", CreateInstance<LatinAbbrev>().SetParameters("30AC",SafeLocalize.Localize("Instructions/Abbreviations/at least half an hour before food"),false));
            abbreviations.Add("31/2", CreateInstance<LatinAbbrev>().SetParameters("31/2",SafeLocalize.Localize("Instructions/Abbreviations/THREE and a HALF"),false));
            abbreviations.Add("34H", CreateInstance<LatinAbbrev>().SetParameters("34H",SafeLocalize.Localize("Instructions/Abbreviations/THREE to FOUR hourly"),false));
            abbreviations.Add("3H", CreateInstance<LatinAbbrev>().SetParameters("3H",SafeLocalize.Localize("Instructions/Abbreviations/THREE hourly"),false));
            // Localization keys may carry extra characters such as the leading asterisk here; the
            // key string is passed to SafeLocalize.Localize exactly as written.
            abbreviations.Add("3MTH", CreateInstance<LatinAbbrev>().SetParameters("3MTH",SafeLocalize.Localize("Instructions/Abbreviations/*Not for use on infants less than 3 months old*"),false));
            abbreviations.Add("3RD", CreateInstance<LatinAbbrev>().SetParameters("3RD",SafeLocalize.Localize("Instructions/Abbreviations/third"),false));
            abbreviations.Add("4", CreateInstance<LatinAbbrev>().SetParameters("4",SafeLocalize.Localize("Instructions/Abbreviations/FOUR"),true));
            abbreviations.Add("4-6H", CreateInstance<LatinAbbrev>().SetParameters("4-6H",SafeLocalize.Localize("Instructions/Abbreviations/FOUR to SIX hourly"),false));
            abbreviations.Add("4.", CreateInstance<LatinAbbrev>().SetParameters("4.",SafeLocalize.Localize("Instructions/Abbreviations/4"),true));
            abbreviations.Add("41/2", CreateInstance<LatinAbbrev>().SetParameters("41/2",SafeLocalize.Localize("Instructions/Abbreviations/FOUR and a HALF"),true));
            abbreviations.Add("46H", CreateInstance<LatinAbbrev>().SetParameters("46H",SafeLocalize.Localize("Instructions/Abbreviations/FOUR to SIX hourly"),false));
            abbreviations.Add("4H", CreateInstance<LatinAbbrev>().SetParameters("4H",SafeLocalize.Localize("Instructions/Abbreviations/FOUR hourly"),false));
            abbreviations.Add("4TH", CreateInstance<LatinAbbrev>().SetParameters("4TH",SafeLocalize.Localize("Instructions/Abbreviations/fourth"),false));
            abbreviations.Add("5", CreateInstance<LatinAbbrev>().SetParameters("5",SafeLocalize.Localize("Instructions/Abbreviations/FIVE"),true));
            abbreviations.Add("5.", CreateInstance<LatinAbbrev>().SetParameters("5.",SafeLocalize.Localize("Instructions/Abbreviations/5"),true));
            abbreviations.Add("5.5", CreateInstance<LatinAbbrev>().SetParameters("5.5",SafeLocalize.Localize("Instructions/Abbreviations/FIVE and a HALF"),true));
            abbreviations.Add("5.5.", CreateInstance<LatinAbbrev>().SetParameters("5.5.",SafeLocalize.Localize("Instructions/Abbreviations/5.5"),true));
            abbreviations.Add("50", CreateInstance<LatinAbbrev>().SetParameters("50",SafeLocalize.Localize("Instructions/Abbreviations/FIFTY"),true));
            abbreviations.Add("51/2", CreateInstance<LatinAbbrev>().SetParameters("51/2",SafeLocalize.Localize("Instructions/Abbreviations/FIVE and a HALF"),false));
            abbreviations.Add("5H", CreateInstance<LatinAbbrev>().SetParameters("5H",SafeLocalize.Localize("Instructions/Abbreviations/FIVE hourly"),false));
            abbreviations.Add("5TH", CreateInstance<LatinAbbrev>().SetParameters("5TH",SafeLocalize.Localize("Instructions/Abbreviations/fifth"),false));
            abbreviations.Add("6", CreateInstance<LatinAbbrev>().SetParameters("6",SafeLocalize.Localize("Instructions/Abbreviations/SIX"),true));
            abbreviations.Add("6.", CreateInstance<LatinAbbrev>().SetParameters("6.",SafeLocalize.Localize("Instructions/Abbreviations/6"),true));
            abbreviations.Add("6.5", CreateInstance<LatinAbbrev>().SetParameters("6.5",SafeLocalize.Localize("Instructions/Abbreviations/SIX and a HALF"),true));
            abbreviations.Add("6.5.", CreateInstance<LatinAbbrev>().SetParameters("6.5.",SafeLocalize.Localize("Instructions/Abbreviations/6.5"),true));
            // "61/2" uses a localization key in a different letter case from the similar "71/2"
            // entry; localization keys are passed verbatim, so their case matters only to
            // SafeLocalize.Localize.
            abbreviations.Add("61/2", CreateInstance<LatinAbbrev>().SetParameters("61/2",SafeLocalize.Localize("Instructions/Abbreviations/SIX AND A HALF"),true));
            abbreviations.Add("6H", CreateInstance<LatinAbbrev>().SetParameters("6H",SafeLocalize.Localize("Instructions/Abbreviations/SIX hourly"),false));
            abbreviations.Add("6TH", CreateInstance<LatinAbbrev>().SetParameters("6TH",SafeLocalize.Localize("Instructions/Abbreviations/sixth"),false));
            abbreviations.Add("7", CreateInstance<LatinAbbrev>().SetParameters("7",SafeLocalize.Localize("Instructions/Abbreviations/SEVEN"),true));
            abbreviations.Add("7.", CreateInstance<LatinAbbrev>().SetParameters("7.",SafeLocalize.Localize("Instructions/Abbreviations/7"),true));
            abbreviations.Add("7.5", CreateInstance<LatinAbbrev>().SetParameters("7.5",SafeLocalize.Localize("Instructions/Abbreviations/SEVEN and a HALF"),true));
            abbreviations.Add("7.5.", CreateInstance<LatinAbbrev>().SetParameters("7.5.",SafeLocalize.Localize("Instructions/Abbreviations/7.5"),true));
            abbreviations.Add("71/2", CreateInstance<LatinAbbrev>().SetParameters("71/2",SafeLocalize.Localize("Instructions/Abbreviations/SEVEN and a HALF"),true));
            // Multi-letter suffixes such as "DAYS" work the same way as "H": the whole token
            // "7DAYS" must match, so "7 DAYS" split into two words would not.
            abbreviations.Add("7DAYS", CreateInstance<LatinAbbrev>().SetParameters("7DAYS",SafeLocalize.Localize("Instructions/Abbreviations/Continue for 7 days after symptoms resolve"),false));
            abbreviations.Add("7H", CreateInstance<LatinAbbrev>().SetParameters("7H",SafeLocalize.Localize("Instructions/Abbreviations/SEVEN hourly"),false));
            abbreviations.Add("7TH", CreateInstance<LatinAbbrev>().SetParameters("7TH",SafeLocalize.Localize("Instructions/Abbreviations/seventh"),false));
            abbreviations.Add("8", CreateInstance<LatinAbbrev>().SetParameters("8",SafeLocalize.Localize("Instructions/Abbreviations/EIGHT"),true));
            abbreviations.Add("8.", CreateInstance<LatinAbbrev>().SetParameters("8.",SafeLocalize.Localize("Instructions/Abbreviations/8"),true));
            abbreviations.Add("8.5", CreateInstance<LatinAbbrev>().SetParameters("8.5",SafeLocalize.Localize("Instructions/Abbreviations/EIGHT and a HALF"),true));
            abbreviations.Add("8.5.", CreateInstance<LatinAbbrev>().SetParameters("8.5.",SafeLocalize.Localize("Instructions/Abbreviations/8.5"),true));
            abbreviations.Add("8H", CreateInstance<LatinAbbrev>().SetParameters("8H",SafeLocalize.Localize("Instructions/Abbreviations/EIGHT hourly"),false));
            abbreviations.Add("9", CreateInstance<LatinAbbrev>().SetParameters("9",SafeLocalize.Localize("Instructions/Abbreviations/NINE"),true));
            abbreviations.Add("9.", CreateInstance<LatinAbbrev>().SetParameters("9.",SafeLocalize.Localize("Instructions/Abbreviations/9"),true));
            abbreviations.Add("9.5", CreateInstance<LatinAbbrev>().SetParameters("9.5",SafeLocalize.Localize("Instructions/Abbreviations/NINE and a HALF"),true));
            abbreviations.Add("9.5.", CreateInstance<LatinAbbrev>().SetParameters("9.5.",SafeLocalize.Localize("Instructions/Abbreviations/9.5"),true));
            abbreviations.Add("AP", CreateInstance<LatinAbbrev>().SetParameters("AP",SafeLocalize.Localize("Instructions/Abbreviations/Apply"),false));
            // "BD" and "BID" are separate keys sharing one localization key; adding another
            // synonym means another line like these.
            abbreviations.Add("BD", CreateInstance<LatinAbbrev>().SetParameters("BD",SafeLocalize.Localize("Instructions/Abbreviations/TWICE a day"),false));
            abbreviations.Add("BID", CreateInstance<LatinAbbrev>().SetParameters("BID",SafeLocalize.Localize("Instructions/Abbreviations/TWICE a day"),false));
            // A one-letter key matches any standalone word "d" or "D", since the upper-case form
            // is checked first.
            abbreviations.Add("D", CreateInstance<LatinAbbrev>().SetParameters("D",SafeLocalize.Localize("Instructions/Abbreviations/daily"),false));
            abbreviations.Add("FR", CreateInstance<LatinAbbrev>().SetParameters("FR",SafeLocalize.Localize("Instructions/Abbreviations/*Freeze"),false));
            abbreviations.Add("IAF", CreateInstance<LatinAbbrev>().SetParameters("IAF",SafeLocalize.Localize("Instructions/Abbreviations/with or soon after food"),false));
            abbreviations.Add("INJ", CreateInstance<LatinAbbrev>().SetParameters("INJ",SafeLocalize.Localize("Instructions/Abbreviations/Inject as directed"),false));
            // The "L" codes are short tokens mapped to label-style texts; "L1" and "L14" are
            // distinct exact keys, so one never shadows the other.
            abbreviations.Add("L1", CreateInstance<LatinAbbrev>().SetParameters("L1",SafeLocalize.Localize("Instructions/Abbreviations/*May cause drowsiness"),false));
            abbreviations.Add("L14", CreateInstance<LatinAbbrev>().SetParameters("L14",SafeLocalize.Localize("Instructions/Abbreviations/*Rinse mouth out with water after use"),false));
            abbreviations.Add("L2", CreateInstance<LatinAbbrev>().SetParameters("L2",SafeLocalize.Localize("Instructions/Abbreviations/*No alcohol"),false));
            abbreviations.Add("L6", CreateInstance<LatinAbbrev>().SetParameters("L6",SafeLocalize.Localize("Instructions/Abbreviations/*Refrigerate"),false));
            abbreviations.Add("L9", CreateInstance<LatinAbbrev>().SetParameters("L9",SafeLocalize.Localize("Instructions/Abbreviations/*Do NOT stop taking this medication"),false));
            // Lower-case keys begin here. Input "M" misses as "M" on the first check and then
            // matches "m" after ToLower, so these keys still accept either case.
            abbreviations.Add("m", CreateInstance<LatinAbbrev>().SetParameters("m",SafeLocalize.Localize("Instructions/Abbreviations/in the MORNING"),false));
            abbreviations.Add("mn", CreateInstance<LatinAbbrev>().SetParameters("mn",SafeLocalize.Localize("Instructions/Abbreviations/in the MORNING and at NIGHT"),false));
            abbreviations.Add("n", CreateInstance<LatinAbbrev>().SetParameters("n",SafeLocalize.Localize("Instructions/Abbreviations/at NIGHT"),false));
            // A mixed-case word like "Noon" fails the upper-case check as "NOON" and then matches
            // after ToLower as "noon".
            abbreviations.Add("noon", CreateInstance<LatinAbbrev>().SetParameters("noon",SafeLocalize.Localize("Instructions/Abbreviations/at NOON"),false));
            abbreviations.Add("NY", CreateInstance<LatinAbbrev>().SetParameters("NY",SafeLocalize.Localize("Instructions/Abbreviations/nightly"),false));
            abbreviations.Add("OHAF", CreateInstance<LatinAbbrev>().SetParameters("OHAF",SafeLocalize.Localize("Instructions/Abbreviations/one hour after food"),false));
            abbreviations.Add("OU", CreateInstance<LatinAbbrev>().SetParameters("OU",SafeLocalize.Localize("Instructions/Abbreviations/both eyes"),false));
            abbreviations.Add("PC", CreateInstance<LatinAbbrev>().SetParameters("PC",SafeLocalize.Localize("Instructions/Abbreviations/after food"),false));
            abbreviations.Add("PRN", CreateInstance<LatinAbbrev>().SetParameters("PRN",SafeLocalize.Localize("Instructions/Abbreviations/when required"),false));
            // "Q" and the longer "Q…" codes below are independent keys; "Q4H" matches only its own
            // entry and is never split into "Q" plus "4H".
            abbreviations.Add("Q", CreateInstance<LatinAbbrev>().SetParameters("Q",SafeLocalize.Localize("Instructions/Abbreviations/every"),false));
            abbreviations.Add("Q1H", CreateInstance<LatinAbbrev>().SetParameters("Q1H",SafeLocalize.Localize("Instructions/Abbreviations/every HOUR"),false));
            abbreviations.Add("Q2D", CreateInstance<LatinAbbrev>().SetParameters("Q2D",SafeLocalize.Localize("Instructions/Abbreviations/every second day"),false));
            abbreviations.Add("Q2H", CreateInstance<LatinAbbrev>().SetParameters("Q2H",SafeLocalize.Localize("Instructions/Abbreviations/every TWO hours"),false));
            abbreviations.Add("Q3H", CreateInstance<LatinAbbrev>().SetParameters("Q3H",SafeLocalize.Localize("Instructions/Abbreviations/every THREE hours"),false));
            abbreviations.Add("Q4H", CreateInstance<LatinAbbrev>().SetParameters("Q4H",SafeLocalize.Localize("Instructions/Abbreviations/every FOUR hours"),false));
            abbreviations.Add("Q5H", CreateInstance<LatinAbbrev>().SetParameters("Q5H",SafeLocalize.Localize("Instructions/Abbreviations/every FIVE hours"),false));
            abbreviations.Add("Q6H", CreateInstance<LatinAbbrev>().SetParameters("Q6H",SafeLocalize.Localize("Instructions/Abbreviations/every SIX hours"),false));
            abbreviations.Add("Q8H", CreateInstance<LatinAbbrev>().SetParameters("Q8H",SafeLocalize.Localize("Instructions/Abbreviations/every EIGHT hours"),false));
            abbreviations.Add("QAD", CreateInstance<LatinAbbrev>().SetParameters("QAD",SafeLocalize.Localize("Instructions/Abbreviations/every alternate day"),false));
            abbreviations.Add("QH", CreateInstance<LatinAbbrev>().SetParameters("QH",SafeLocalize.Localize("Instructions/Abbreviations/every hour"),false));
            // "qid" is stored in lower case while "BID" is stored in upper case; both still accept
            // either case of input, because each is reached by one of the two branches in
            // ReplaceAbbreviation.
            abbreviations.Add("qid", CreateInstance<LatinAbbrev>().SetParameters("qid",SafeLocalize.Localize("Instructions/Abbreviations/FOUR times a day"),false));
            // "QQH" and "Q4H" share the "every FOUR hours" localization key.
            abbreviations.Add("QQH", CreateInstance<LatinAbbrev>().SetParameters("QQH",SafeLocalize.Localize("Instructions/Abbreviations/every FOUR hours"),false));
            abbreviations.Add("QTH", CreateInstance<LatinAbbrev>().SetParameters("QTH",SafeLocalize.Localize("Instructions/Abbreviations/every TWELVE hours"),false));
            abbreviations.Add("SW", CreateInstance<LatinAbbrev>().SetParameters("SW",SafeLocalize.Localize("Instructions/Abbreviations/swallowed whole"),false));
            // "tds" is the other lower-case frequency key and is reached the same way as "qid".
            abbreviations.Add("tds", CreateInstance<LatinAbbrev>().SetParameters("tds",SafeLocalize.Localize("Instructions/Abbreviations/THREE times a day"),false));
            abbreviations.Add("TOP", CreateInstance<LatinAbbrev>().SetParameters("TOP",SafeLocalize.Localize("Instructions/Abbreviations/topically"),false));
            abbreviations.Add("UAF", CreateInstance<LatinAbbrev>().SetParameters("UAF",SafeLocalize.Localize("Instructions/Abbreviations/until all finished"),false));
            abbreviations.Add("UAG", CreateInstance<LatinAbbrev>().SetParameters("UAG",SafeLocalize.Localize("Instructions/Abbreviations/until all given"),false));
            abbreviations.Add("UAT", CreateInstance<LatinAbbrev>().SetParameters("UAT",SafeLocalize.Localize("Instructions/Abbreviations/until all taken"),false));
            abbreviations.Add("UF", CreateInstance<LatinAbbrev>().SetParameters("UF",SafeLocalize.Localize("Instructions/Abbreviations/until finished"),false));
            // "WK", "WKLY" and "WKS" must each be listed, because the exact whole-word match gives
            // no prefix or suffix matching between them.
            abbreviations.Add("WK", CreateInstance<LatinAbbrev>().SetParameters("WK",SafeLocalize.Localize("Instructions/Abbreviations/week"),false));
            abbreviations.Add("WKLY", CreateInstance<LatinAbbrev>().SetParameters("WKLY",SafeLocalize.Localize("Instructions/Abbreviations/weekly"),false));
            abbreviations.Add("WKS", CreateInstance<LatinAbbrev>().SetParameters("WKS",SafeLocalize.Localize("Instructions/Abbreviations/weeks"),false));
        }
    }
}
