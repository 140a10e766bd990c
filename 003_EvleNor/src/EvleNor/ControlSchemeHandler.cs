/*
 * Sorts pointer input into tap, swipe, hold or UI press. The inputs are the "Interact" button with
 * the mouse position, legacy touches, the pen tip and the Input System touchscreen. Results go
 * into static flags that other scripts read. Update clears the flags and calls Listen unless a
 * classification is already running. Listen records where the press began and starts WaitToListen
 * if the press is on UI, otherwise CheckGesture. CheckGesture samples the position every
 * gestureWait seconds until release. Update also keeps running pen and touchscreen deltas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace EvleNor
{
  public class ControlSchemeHandler : MonoBehaviour
  {
    public float gestureWait = 0.1f; //Seconds to wait before checking if we have moved.  Time that taps/swipes are established.
    public int swipeFudgeFactor = 10; //Pixels the touch can move before it is counted as swiping and not tapping.
    public static bool unsure = false; //Are we unsure about being tapped or swiped? Between done.
    public static bool uiTapped = false; //Did the user tap, swipe, or hold on a UI object?
    public static bool isSwiping = false; //Did the user swipe?
    public static bool isTapping = false; //Did the user tap (as in, movement is < swipeFudgeFactor)
    public static bool isHeld = false; //Did the user tap and hold?
    protected bool waiting = false; //Are we waiting to get an answer?
    public static Vector2 startedTouchPosition; //Just to make life easier
    private static bool DEBUGGING = false;
    /// <summary>
    /// Pen movement since the last frame the tip was down; penLastPosition is not reset on lift, so
    /// a new stroke's first delta is measured from where the previous one ended.
    /// </summary>
    public static Vector2 penDelta = new Vector2(0.0f,0.0f);
    protected static Vector2 penLastPosition = new Vector2(0.0f,0.0f);
    /// <summary>
    /// Refreshed only on frames when the pen tip is not pressed; otherwise it keeps its last value.
    /// </summary>
    public static Vector2 touchDelta = new Vector2(0.0f,0.0f);
    public static Text debugLabel;

    void Awake ()
    {
      // The label is found by object name; if there is none, debugLabel stays null.
      GameObject go = GameObject.Find ("DebugLabel");
      if (go != null)
      {
        debugLabel = go.GetComponent<Text> ();
        // DEBUGGING is set false here, so the label is hidden in normal runs.
        go.SetActive (DEBUGGING);
        debugLabel.enabled = DEBUGGING;
      }
    }

    void Update()
    {
      if (DEBUGGING)
      {
        debugLabel.text = "uiTapped:"+uiTapped+" isTapping:"+isTapping+" isSwiping:"+isSwiping+" unsure:"+unsure+" isHeld:"+isHeld;
        if (debugLabel != null)
        {
          if (Pen.current != null)
          {
            bool penPressed = penIsPressed();
            debugLabel.text += "\npenIsPressed:"+penPressed+" barrel1:"+Pen.current.firstBarrelButton.isPressed+" barrel2:"+Pen.current.secondBarrelButton.isPressed+" barrel3:"+Pen.current.thirdBarrelButton.isPressed;
            debugLabel.text += "\nPos:"+Pen.current.position.x.ReadValue().ToString("f2")+","+Pen.current.position.y.ReadValue().ToString("f2")+"\nDelta:"+Pen.current.delta.x.ReadValue().ToString("f2")+","+Pen.current.delta.y.ReadValue().ToString("f2");
            debugLabel.text += "\nPenLastPosition:"+penLastPosition.x.ToString("f1")+","+penLastPosition.y.ToString("f1")+"  MyDelta:"+penDelta.x.ToString("f1")+","+penDelta.y.ToString("f1");
          }
          if (Touchscreen.current != null && Touchscreen.current.primaryTouch != null)
          {
            debugLabel.text += "\nTouchPosition:"+Touchscreen.current.primaryTouch.position.x.ReadValue().ToString("f1")+","+Touchscreen.current.primaryTouch.position.x.ReadValue().ToString("f1")+"  TouchDelta:"+Touchscreen.current.primaryTouch.delta.x.ReadValue().ToString("f1")+","+Touchscreen.current.primaryTouch.delta.y.ReadValue().ToString("f1");
            debugLabel.text += "\nPrimary touch inProgress:"+Touchscreen.current.primaryTouch.isInProgress+" isTapped:"+Touchscreen.current.primaryTouch.isInProgress+" IsPressed:"+Touchscreen.current.primaryTouch.IsPressed()+" pressure:"+Touchscreen.current.primaryTouch.pressure.ReadValue().ToString("f1");
          }
        }
      }

      if (Pen.current != null && Pen.current.tip.isPressed)
      {
        // The delta is worked out by hand from the stored last position rather than taken from the
        // pen's own delta control.
        penDelta = new Vector2(Pen.current.position.x.ReadValue()-penLastPosition.x,Pen.current.position.y.ReadValue()-penLastPosition.y);
        penLastPosition = new Vector2(Pen.current.position.x.ReadValue(),Pen.current.position.y.ReadValue());
      }
      else if (windowsTouchscreenTouched())
      {
        touchDelta = new Vector2(Touchscreen.current.primaryTouch.delta.x.ReadValue(), Touchscreen.current.primaryTouch.delta.y.ReadValue());
      }

      if (waiting) //we're already waiting for an answer. This function will have been called due to an Update call.  Just return and don't restart the process.
      {
        return;
      }

      // Flags set by a finished CheckGesture stay readable until this reset, which happens in the
      // next Update that finds waiting false.
      uiTapped = false; 
      isTapping = false; 
      isSwiping = false; 
      unsure = false;
      isHeld = false;

      Listen();
    }

    /// <summary>
    /// Returns false when no pen device is present.
    /// </summary>
    public static bool penIsPressed()
    {
      bool answer = false;
      if (Pen.current != null)
      {
        answer = Pen.current.tip.isPressed;
      }
      return answer;
    }

    /// <summary>
    /// Uses the Input System's primary touch, alongside the legacy Input.touchCount check used
    /// elsewhere.
    /// </summary>
    public static bool windowsTouchscreenTouched()
    {
      if (Touchscreen.current != null && Touchscreen.current.primaryTouch != null)
      {
        if (Touchscreen.current.primaryTouch.ReadValue().isInProgress)
        {
          return true;
        }
      }
      return false;
    }

    private void Listen()
    {
      //Listen for input and get started checking for gesture type.
      if (Input.GetButton ("Interact") || Input.touchCount > 0 || penIsPressed() || windowsTouchscreenTouched())
      {
        // Each active input overwrites startedTouchPosition in turn, so when several are active
        // the position comes from the touchscreen first, then the pen, then a legacy touch, then
        // the mouse.
        if (Input.GetButton ("Interact"))
        {
          startedTouchPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
          unsure = true;
        }
        if (Input.touchCount > 0)
        {
          startedTouchPosition = Input.GetTouch(0).position;
          unsure = true;
        }
        if (penIsPressed())
        {
          startedTouchPosition = new Vector2(Pen.current.position.x.ReadValue(),Pen.current.position.y.ReadValue());
          unsure = true;
          if (DEBUGGING && debugLabel)
          {
            debugLabel.text += "\npen pressed in Listen";
          }
        }
        if (windowsTouchscreenTouched())
        {
          startedTouchPosition = new Vector2(Touchscreen.current.primaryTouch.position.x.ReadValue(),Touchscreen.current.primaryTouch.position.y.ReadValue());
          unsure = true;
          if (DEBUGGING && debugLabel)
          {
            debugLabel.text += "\nwindows touched in Listen";
          }
        }

        // The UI test uses only the starting position; a press that begins off UI is treated as a
        // gesture even if it later moves over UI.
        if (CheckUI())
        {
          uiTapped = true;
          StartCoroutine(WaitToListen());
        }
        else
        {
          StartCoroutine(CheckGesture());
        }
      }
    }

    /// <summary>
    /// Blocks new gesture detection for 0.2 s after a UI press, and uiTapped stays true for that
    /// time because Update skips its reset while waiting.
    /// </summary>
    protected IEnumerator WaitToListen()
    {
      waiting = true;
      isTapping = false;
      isSwiping = false;
      yield return new WaitForSeconds(.2f);
      waiting = false;
    }

    /// <summary>
    /// The first sample comes only after gestureWait, so a press released within that time is still
    /// reported as a tap.
    /// </summary>
    protected IEnumerator CheckGesture()
    {
      waiting = true; //something has handled the input, so no need to start CheckGesture all over again.

      while (waiting && !uiTapped)
      {
        yield return new WaitForSeconds (gestureWait);

        // Stays zero only when nothing is pressed, and that case goes to the release branch, which
        // never reads it.
        Vector2 currTouchPosition = Vector2.zero;
        if (Input.GetButton ("Interact"))
        {
          currTouchPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
        if (Input.touchCount > 0)
        {
          currTouchPosition = Input.GetTouch(0).position;
        }
        if (penIsPressed ())
        {
          currTouchPosition = new Vector2(Pen.current.position.x.ReadValue(),Pen.current.position.y.ReadValue());
          if (DEBUGGING && debugLabel)
          {
            debugLabel.text += "\npen pressed in CheckGesture";
          }
        }
        if (windowsTouchscreenTouched())
        {
          currTouchPosition = new Vector2(Touchscreen.current.primaryTouch.position.x.ReadValue(),Touchscreen.current.primaryTouch.position.y.ReadValue());
          if (DEBUGGING && debugLabel)
          {
            debugLabel.text += "\nwindows touched in CheckGesture";
          }
        }

        // Each sample has one of three outcomes. Release ends the loop. A move of more than
        // swipeFudgeFactor on either axis from the start is a swipe: from (100,100) to (108,115)
        // with 10 is a swipe because 15 > 10. Anything else is a hold.
        if (!Input.GetButton ("Interact") && Input.touchCount == 0 && !penIsPressed() && !windowsTouchscreenTouched())
        {
          //tap?
          if (!isSwiping)
          {
            // A press that already swiped stays a swipe; any other press becomes a tap on release,
            // even after a hold, and isHeld is not cleared.
            isTapping = true;
            unsure = false;
          }
          waiting = false;
        }
        else if (Mathf.Abs(currTouchPosition.x - startedTouchPosition.x) > swipeFudgeFactor || Mathf.Abs(currTouchPosition.y - startedTouchPosition.y) > swipeFudgeFactor)
        {
          //swipe?
          isSwiping = true;
          // isSwiping stays set for the rest of the press, even if the pointer comes back near its
          // start.
          unsure = false;
        }
        else
        {
          //tap and hold?
          isHeld = true;
        }
      }
    }

    /// <summary>
    /// True when EventSystem.RaycastAll reports at least one hit at the press start position.
    /// </summary>
    protected bool CheckUI()
    {
        // Get all hit objects from the click position.
        return CastRayAgainstUI(startedTouchPosition).Count > 0;
    }

    protected List<RaycastResult> CastRayAgainstUI(Vector2 screenPosition) {
        // Construct a PointerEventData instance that the RaycastAll method needs.
        PointerEventData pointerData = new PointerEventData(EventSystem.current) { position = screenPosition };
        List<RaycastResult> hitObjects = new List<RaycastResult>();
        // Call RaycastAll
        EventSystem.current.RaycastAll(pointerData, hitObjects);
        // Return result.
        return hitObjects;
    }
  }
}
