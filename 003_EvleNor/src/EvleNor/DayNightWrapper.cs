/*
 * Gives SetDay and SetNight calls that take no arguments, set the scene DayNight's isNight and
 * call ChangeMaterial; both do nothing if Awake found no DayNight.
 */
using UnityEngine;

namespace EvleNor
{
  public class DayNightWrapper : MonoBehaviour
  {
    public DayNight dayNightSystem;

    void Awake()
    {
      dayNightSystem = (DayNight)FindObjectOfType(typeof(DayNight));
    }

    public void SetDay()
    {
      if (dayNightSystem != null)
      {
        dayNightSystem.isNight = false;
        dayNightSystem.ChangeMaterial();
      }
    }

    public void SetNight()
    {
      if (dayNightSystem != null)
      {
        dayNightSystem.isNight = true;
        dayNightSystem.ChangeMaterial();
      }
    }
  }
}
