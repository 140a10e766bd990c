/*
 * Holds one score entry: player, scenario, difficulty, date, time taken and score. The constructor
 * sets some fields, and SetValue sets fields one at a time by case-insensitive name. totalScores
 * and difficulties are static and shared by every entry.
 */
using System;
using System.Collections.Generic;

public class GlobalScore
{
    public string username, scenarioName, scenarioDifficulty;
    public bool isPrescription;
    public DateTime dateplayed;
    public int secondsTaken;
    public int score;
    public bool isSelected;
    public static int totalScores;

    public static List<string> difficulties;

    public GlobalScore() { }
    public GlobalScore

(string username, string scenarioName, string scenarioDifficulty, DateTime dateplayed, int score)
    {
        this.username = username;
        this.scenarioName = scenarioName;
        this.scenarioDifficulty = scenarioDifficulty;
        this.dateplayed = dateplayed;
        this.score = score;

        // Each call of this constructor replaces the shared difficulties list with a new empty
        // one.
        GlobalScore.difficulties = new List<string>();
    }

    public void SetValue(string name, string val)
    {
        // Names are lowercased, so "UserName" matches; unknown names change nothing.
        switch (name.ToLower())
        {
            case "username":
                this.username = val;
                break;

            case "scenarioname":
                this.scenarioName = val;
                break;

            case "scenariodifficulty":
                this.scenarioDifficulty = val;
                break;

            case "prescription":
                // int.Parse throws on non-numeric text; values other than 0 or 1 leave
                // isPrescription unchanged.
                if (int.Parse(val) == 0)
                {
                    this.isPrescription = false;
                    return;
                }
                if (int.Parse(val) == 1)
                {
                    this.isPrescription = true;
                }

                break;

            case "secondstaken":
                this.secondsTaken = int.Parse(val);
                break;

            case "dateplayed":
                // DateTime.Parse reads the text using the current culture.
                this.dateplayed = DateTime.Parse(val);
                break;

            case "score":
                this.score = int.Parse(val);
                break;
        }
    }
}
