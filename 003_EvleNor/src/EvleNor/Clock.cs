/*
 * Runs a 24-hour clock from scaled frame time and turns two hand objects to show it. Each Update
 * adds deltaTime × clockSpeed to a fractional-second accumulator, and a whole second carries into
 * seconds, minutes and hours, which wrap at 60, 60 and 24.
 */
using UnityEngine;

namespace EvleNor
{
  public class Clock : MonoBehaviour
  {
    public int minutes = 0;
    public int hour = 0;
    private int seconds = 0;

    private float msecs = 0; //not really a real thing but nice hack
	    //needs to be reset to correct values on round restart if you implement

    public GameObject pointerMinutes;
    public GameObject pointerHours;
    public float clockSpeed = 1f;

    void Start()
    {
      if (pointerMinutes == null)
      {
        Debug.Log("Clock::Start:: The minutes hand (pointerMinutes) was not set. Set this in the inspector. " + this.gameObject.name + " is disabled.");
        // A disabled component gets no Update calls, so it never touches the missing hand.
        this.enabled = false;
      }

      if (pointerHours == null)
      {
        Debug.Log("Clock::Start:: The hours hand (pointerHours) was not set. Set this in the inspector. " + this.gameObject.name + " is disabled.");
        this.enabled = false;
      }

      msecs = 0;
      seconds = 0;
    }

    void Update()
    {
      msecs += Time.deltaTime * clockSpeed;

      // At most one second is taken per frame, so with a large clockSpeed the surplus stays in
      // msecs and the clock catches up over later frames.
      if (msecs >= 1.0f)
      {
        msecs--;
        seconds++;

        if (seconds >= 60)
        {
          seconds = 0;
          minutes++;

          if (minutes >= 60)
          {
            minutes = 0;
            hour++;

            if (hour >= 24)
            {
              hour = 0;
            }
          }
        }
      }

      // The minute hand turns 6° per minute and the hour hand 30° per hour plus 0.5° per minute;
      // at 3:30 that gives 180° and 90 + 15 = 105°. Seconds are not shown.
      float minAngle2 = (float)(minutes * 6.0);
      float hourAngle = (float)(hour * 30.0) + (0.5f * minutes);

      // Apply transformations to minute/hour pointers
      pointerMinutes.transform.localEulerAngles = new Vector3(0, 0, minAngle2);
      pointerHours.transform.localEulerAngles = new Vector3(0, 0, hourAngle);
    }
  }
}
