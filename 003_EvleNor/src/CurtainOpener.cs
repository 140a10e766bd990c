using UnityEngine;

public class CurtainOpener : MonoBehaviour, Clickable
{ 
	private Animator animator;
	public bool OpenOtherWay;
	
	private string openString;
	private string closeString;
	/// <summary>
	/// Starts open, so the first click plays the close animation.
	/// </summary>
	private bool open = true;
	
	// This function runs when the script begins
	public void Start()
	{
		animator = transform.GetComponent<Animator>();
		
		// These names must match state names in the Animator, or Play finds nothing.
		if(OpenOtherWay)
		{
			openString = "CurtainOpenLeft";
			closeString = "CurtainCloseLeft";
		}
		else
		{
			openString = "CurtainOpenRight";
			closeString = "CurtainCloseRight";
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
