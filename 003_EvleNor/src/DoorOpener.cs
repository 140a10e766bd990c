using UnityEngine;

public class DoorOpener : MonoBehaviour, Clickable
{
	private Animator animator;
	/// <summary>
	/// Starts false, so the first click plays the open animation.
	/// </summary>
	private bool open;
	public bool OpenOtherWay;
	
	private string openString;
	private string closeString;

	// This function runs when the script begins
	public void Start()
	{
		animator = transform.GetComponent<Animator>();
		
		// These names must match state names in the Animator, or Play finds nothing.
		if(OpenOtherWay)
		{
			openString = "OpenDoor2";
			closeString = "CloseDoor2";
		}
		else
		{
			openString = "OpenDoor";
			closeString = "CloseDoor";
		}
	}
	
	// This is called by LookAt.cs when this object is clicked upon
	public void Click()
	{
		print("Clicked");
		
		// Play the animation
		if(open)
		{
			animator.Play(closeString);
			open = false;
		}
		else
		{
			animator.Play(openString);
			open = true;
		}
		
	}
}
