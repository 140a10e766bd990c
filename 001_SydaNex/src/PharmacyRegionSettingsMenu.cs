/*
 * Reloads the Latin abbreviation list each time a region is chosen, after the base menu handles
 * the choice.
 */
using EvleNor;
using UnityEngine;
namespace SydaNex
{
    public class PharmacyRegionSettingsMenu : RegionSettingsMenu
    { 
        public override void ReportChosenValue(int chosen)
        {
            base.ReportChosenValue(chosen);
            LatinAbbrev.LoadAbbreviations();
        }
    }
}
