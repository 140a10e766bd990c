/*
 * Plain serializable data holder whose six fields, the score and timestamp included, are all
 * strings.
 */
using System;

namespace EvleNor
{
  [Serializable]
public class HighScore
{
  public string continent;
  public string city;
  public string scenario_version;
  public string pla_name;
  public string created_dt;
  public string simc_score;
}
}
