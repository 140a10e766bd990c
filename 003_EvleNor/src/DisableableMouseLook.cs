/*
 * Turns a camera object, and optionally an avatar, from mouse, pen, touch and joystick input each
 * frame. Settings and rotation state are static, so every instance shares them, and self points at
 * the instance whose Awake ran last. Update returns early in two cases: while paused, where it
 * only keeps the camera on the avatar's facing as it walks, and when neither gamer controls nor
 * swiping is active. Otherwise the selected axes mode sets yaw, pitch or both. Unpause lifts the
 * pause only once a player avatar exists. LookAt snaps to a target and clears the smoothing state
 * so the next Update starts from the new facing.
 */
using EvleNor;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class DisableableMouseLook : MonoBehaviour 
{
    public enum RotationAxes 
    { 
        MouseXAndY = 0, 
        MouseX = 1, 
        MouseY = 2 
    }
    public static DisableableMouseLook self;
    /// <summary>
    /// Shared settings in degrees. In MouseXAndY mode minimumX and maximumX are offsets from the
    /// avatar's yaw; in MouseX mode they bound the yaw directly. minimumY and maximumY bound the
    /// pitch in every mode that uses it.
    /// </summary>
    public static RotationAxes axes = RotationAxes.MouseXAndY;
    public static float sensitivityX = 10F;
    public static float sensitivityY = 10F;
    public static float minimumX = -360F;
    public static float maximumX = 360F;
    public static float minimumY = -60F;
    public static float maximumY = 60F;
    public static bool rotateAvatar = true;

    public static GameObject cameraObject;
    public static GameObject avatarToRotate;

    /// <summary>
    /// Smoothing time in seconds passed to SmoothDamp in MouseXAndY mode; larger values make the
    /// view trail the input for longer.
    /// </summary>
    [Range(0.0f, 0.1f)]
    public float mouseSmooth = 0.04f;

    protected Text debugLabel;

    /// <summary>
    /// Accumulated pitch in degrees, kept between frames and applied negated, so a positive value
    /// looks up.
    /// </summary>
    static float rotationY = 0F;
    /// <summary>
    /// rotationCurrent is the smoothed input delta and currentVelocity is the state SmoothDamp
    /// carries between frames; LookAt zeroes both.
    /// </summary>
    static Vector2 rotationCurrent = new Vector2(0, 0);
    static Vector2 smoothedMouse = new Vector2(0, 0);
    static Vector2 currentVelocity = new Vector2(0, 0);

    /// <summary>
    /// Starts paused, so nothing turns until Unpause succeeds.
    /// </summary>
    public static bool mouseLookPaused = true;
    /// <summary>
    /// Last point LookAt turned to; targets within 0.2 units of it are skipped until Unpause resets
    /// it.
    /// </summary>
    protected static Vector3 lastLookAtPoint = Vector3.zero;
    public static Vector2 targetRotation;
    /// <summary>
    /// Yaw written on the previous MouseXAndY frame, used to detect a wrap across 0/360.
    /// </summary>
    protected float lastRotationX;
    private static bool DEBUGGING = false;

    protected virtual void Awake()
    {
        // Kept if another script already set the shared camera.
        if (cameraObject == null)
        {
            cameraObject = this.gameObject;
        }
        self = this;
        var debugLabelObject = GameObject.Find("DebugLabel");
        if (debugLabelObject != null)
        {
            debugLabel = debugLabelObject.GetComponent<Text>();
        }
        if (debugLabel != null)
        {
            // The label shows only while DEBUGGING is on.
            debugLabel.enabled = DEBUGGING;
        }
    }

    void Update()
    {
        // BEGIN PAUSED CONDITIONS
        if (mouseLookPaused)
        {
            // While paused, the camera copies the avatar's facing only when the player's
            // NavMeshAgent wants to move.
            if (avatarToRotate != null && rotateAvatar && Globals.playerManager.avatar.GetComponent<UnityEngine.AI.NavMeshAgent>().desiredVelocity != Vector3.zero)
            {
                cameraObject.transform.rotation = avatarToRotate.transform.rotation;
            }

            return;
        }
        // Without gamer controls, looking happens only during a swipe.
        if ((!ControlSettingsMenu.gamerControls && !ControlSchemeHandler.isSwiping)) return;

        if (debugLabel != null)
        {
            debugLabel.text = "";
        }
        // END PAUSED CONDITIONS

        if (axes == RotationAxes.MouseXAndY)
        {
            // set target rotation for raw delta of mouse or Pen
            targetRotation = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
            // A swipe that gives no mouse delta falls back to the pen delta while the pen tip is
            // pressed, otherwise to the touch delta.
            if (!ControlSettingsMenu.gamerControls && ControlSchemeHandler.isSwiping && targetRotation.x == 0 && targetRotation.y == 0)
            {
                if (Pen.current != null || ControlSchemeHandler.windowsTouchscreenTouched())
                {
                    if (Pen.current != null && Pen.current.tip.isPressed)
                    {
                        targetRotation = ControlSchemeHandler.penDelta;
                    }
                    else if (ControlSchemeHandler.windowsTouchscreenTouched())
                    {
                        targetRotation = ControlSchemeHandler.touchDelta;
                    }
                }
            }

            // after we get the delta, smoothly move rotationCurrent toward that delta
            rotationCurrent = Vector2.SmoothDamp(rotationCurrent, targetRotation, ref currentVelocity, mouseSmooth, 100f, Time.deltaTime);

            // Yaw is the current yaw plus the scaled smoothed delta: yaw 90, rotationCurrent.x 0.5
            // and sensitivity 10 give 95. Joystick X is added only when the avatar turns.
            float rotationXdesired;
            if (avatarToRotate != null && rotateAvatar)
            {
                rotationXdesired = avatarToRotate.transform.localEulerAngles.y + (rotationCurrent.x * sensitivityX) + (Input.GetAxis("Joy X") * sensitivityX);
            }
            else
            {
                rotationXdesired = cameraObject.transform.localEulerAngles.y + (rotationCurrent.x * sensitivityX);
            }
            
            if (Globals.playerManager.avatar != null)
            {
                // The limits follow the avatar's yaw; Min and Max keep the range valid even if
                // minimumX exceeds maximumX.
                var minX = Globals.playerManager.avatar.transform.localRotation.eulerAngles.y + minimumX;
                var maxX = Globals.playerManager.avatar.transform.localRotation.eulerAngles.y + maximumX;

                var rotationXdesiredBefore = rotationXdesired;

                // Unwrap the angle so that crossing 0 doesn't rotate the wrong way.
                if (lastRotationX > 180 && rotationXdesired < 60)
                {
                    // localEulerAngles.y lies in 0..360, so a turn from 359 to 2 reads as a large
                    // jump; adding 360 gives 362 and keeps the turn small.
                    rotationXdesired += 360;
                }
                if (lastRotationX < 60 && rotationXdesired > 180)
                {
                    // The same unwrap in the other direction: last 1 and desired 358 give -2.
                    rotationXdesired -= 360;
                }

                rotationXdesired = Mathf.Clamp(rotationXdesired, Mathf.Min(minX, maxX), Mathf.Max(minX, maxX));

                if (DEBUGGING && debugLabel)
                {
                    debugLabel.text = debugLabel.text
                        + "lastRotationX:" + lastRotationX.ToString()
                        + " rotationXdesired:" + rotationXdesiredBefore.ToString()
                        + " minX:" + minX.ToString()
                        + " maxX:" + maxX.ToString()
                        + " currentY:" + Globals.playerManager.avatar.transform.localRotation.eulerAngles.y.ToString() + "  ";
                    debugLabel.text += " mouseX:" + Input.GetAxis("Mouse X").ToString();
                    debugLabel.text += " rotationXclamped:" + rotationXdesired.ToString();
                }
            }

            // Pitch accumulates: at 55, a smoothed delta of 0.8 adds 8, and the clamp stops it at
            // 60.
            rotationY += (rotationCurrent.y * sensitivityY) + (Input.GetAxis("Joy Y") * sensitivityY);
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
            // Roll is always zero, so the camera never tilts sideways.
            cameraObject.transform.localRotation = Quaternion.Euler(-rotationY, rotationXdesired, 0);
            if (DEBUGGING && debugLabel)
            {
                debugLabel.text = debugLabel.text + "  cameraObject:" + cameraObject.transform.localEulerAngles.ToString() + "  ";
            }

            if (avatarToRotate != null && rotateAvatar)
            {
                // The avatar gets only yaw, so it stays upright while the camera pitches.
                avatarToRotate.transform.localRotation = Quaternion.Euler(0, rotationXdesired, 0);
                if (DEBUGGING && debugLabel)
                {
                    debugLabel.text = debugLabel.text + "  avatarToRotate:" + avatarToRotate.transform.localEulerAngles.ToString() + "  ";
                }
            }
            // Stored for the next frame's unwrap.
            lastRotationX = rotationXdesired;
        }
        else if (axes == RotationAxes.MouseX)
        {
            float newRotationX;
            if (avatarToRotate != null && rotateAvatar) {
                newRotationX = avatarToRotate.transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX + Input.GetAxis("Joy X") * sensitivityX;
            }
            newRotationX = cameraObject.transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX + Input.GetAxis("Joy X") * sensitivityX;
            // In this mode the limits are absolute and the input is raw rather than smoothed.
            newRotationX = Mathf.Clamp(newRotationX, minimumX, maximumX);
            if (avatarToRotate != null && rotateAvatar) {
                avatarToRotate.transform.localEulerAngles = new Vector3(0, newRotationX, 0);
            }
            // Pitch and roll are set to zero in this mode.
            cameraObject.transform.localEulerAngles = new Vector3(0, newRotationX, 0);

        }
        else
        {
            // Pitch only, from raw input; the camera keeps its yaw.
            rotationY += Input.GetAxis("Mouse Y") * sensitivityY + Input.GetAxis("Joy Y") * sensitivityY;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
            cameraObject.transform.localEulerAngles = new Vector3(-rotationY, cameraObject.transform.localEulerAngles.y, 0);
        }
    }


    void Start()
    {
        // Make the rigid body not change rotation
        if (GetComponent<Rigidbody>())
        {
            // Stops physics from turning the body against the script's rotation.
            GetComponent<Rigidbody>().freezeRotation = true;
        }
    }


    public static void Pause()
    {
        mouseLookPaused = true;
    }

    public static void Unpause()
    {
        // Without a player avatar the view stays paused, but the LookAt point is still cleared, so
        // the next LookAt is not skipped.
        if (Globals.playerManager != null && Globals.playerManager.avatar != null)
        {
            mouseLookPaused = false;
        }
        lastLookAtPoint = Vector3.zero;
    }

    public static void ResetFacing()
    {
        if (cameraObject != null && avatarToRotate != null)
        {
            // Only yaw is copied. rotationY is left as it is, so the next MouseXAndY Update
            // reapplies the stored pitch.
            cameraObject.transform.localEulerAngles = new Vector3(0, avatarToRotate.transform.rotation.eulerAngles.y, 0);
        }
    }


    public static void LookAt(Transform target, bool overrideSafeties = false)
    {
        // Return if it's too super close, but let it be anything beyond that.
        if (!overrideSafeties && Vector3.Distance(lastLookAtPoint, target.position) < 0.2f)
        {
            return;
        }

        lastLookAtPoint = target.position;

        // Clearing the smoothing state and input axes stops leftover motion from turning the view
        // away right after the snap.
        rotationCurrent = new Vector2(0, 0);
        targetRotation = new Vector2(0, 0);
        currentVelocity = new Vector2(0, 0);
        
        Input.ResetInputAxes();
        if (axes == RotationAxes.MouseXAndY)
        {
            // Rotation that faces from the camera toward the target.
            var rotationToLookAt = Quaternion.LookRotation(-(cameraObject.transform.position - target.position).normalized);

            var rotationToLookAtDegrees = rotationToLookAt.eulerAngles;
            // Euler x lies in 0..360, and looking up gives a large value: x 350 gives -350, then
            // adding 360 gives 10, a 10 degree upward pitch.
            rotationY = -rotationToLookAtDegrees.x;
            if (rotationY > 180)
            {
                rotationY -= 360;
            }
            else if (rotationY < -180)
            {
                rotationY += 360;
            }
            // Only the stored pitch is clamped; the camera below takes the exact angle, and the
            // next Update rebuilds it from rotationY.
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            if (avatarToRotate != null && rotateAvatar)
            {
                // The avatar takes only the yaw; the camera also takes the pitch.
                avatarToRotate.transform.localEulerAngles = new Vector3(0, rotationToLookAtDegrees.y, 0);
                cameraObject.transform.localEulerAngles = new Vector3(rotationToLookAtDegrees.x, rotationToLookAtDegrees.y, 0);
            }
            else
            {
                cameraObject.transform.localEulerAngles = new Vector3(rotationToLookAtDegrees.x, rotationToLookAtDegrees.y, 0);
            }
        }
        else if (axes == RotationAxes.MouseX)
        {
            // This mode sets yaw only and leaves pitch at zero.
            var rotationToLookAt = Quaternion.LookRotation(-(cameraObject.transform.position - target.position).normalized);

            var rotationToLookAtDegrees = rotationToLookAt.eulerAngles;

            if (avatarToRotate != null && rotateAvatar)
            {
                avatarToRotate.transform.localEulerAngles = new Vector3(0, rotationToLookAtDegrees.y, 0);
                cameraObject.transform.localEulerAngles = new Vector3(0, rotationToLookAtDegrees.y, 0);
            }
            else
            {
                cameraObject.transform.localEulerAngles = new Vector3(0, rotationToLookAtDegrees.y, 0);
            }
        }
    }


}
