/*
 * On left click, casts a ray up to 5 units along Head's forward and calls Click on the first
 * Clickable found on the hit object or its nearest ancestor.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
	public Transform Head;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update ()
	{
    	if(Input.GetMouseButtonDown(0)){
			print("Test");
            RaycastHit hit;
            if (Physics.Raycast(new Ray(Head.position, Head.forward), out hit, 5))
            {
                Transform objectHit = hit.transform;
				Clickable c = objectHit.GetComponent(typeof(Clickable)) as Clickable;
				while(c == null && objectHit.parent != null){
					objectHit = objectHit.parent;
					c = objectHit.GetComponent(typeof(Clickable)) as Clickable;
				}
				if(c != null){
					c.Click();
				}
            }
		}
	}
}
