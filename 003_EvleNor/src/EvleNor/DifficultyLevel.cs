/*
 * Converts between difficulty names and the enum, with Novice as 0 up to Advanced as 4; FromString
 * ignores case, so "hard" gives Hard.
 */
using System;

namespace EvleNor
{
  public class DifficultyLevel {
    public enum difficulty { Novice, Easy, Intermediate, Hard, Advanced };

    public static string ToString(int difficultyID) {
      return Enum.GetName (typeof(difficulty), difficultyID);
    }

    public static string[] GetDifficultyLevels() {
      return Enum.GetNames (typeof(difficulty));
    }

    public static difficulty FromString(string r) {
      return (difficulty)Enum.Parse (typeof(difficulty), r, true);
    }
  }
}
