using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace EvleNor
{
	/// <summary>
	/// Collects every MenuActivatorNode present at Awake, then reactivates each one every time this
	/// component is enabled.
	/// </summary>
	public class MenuActivator : MonoBehaviour {

		List<MenuActivatorNode> children= new List<MenuActivatorNode>();
		// Get ALL menu activators in scene and put them into children

		void Awake()
		{
			children = new List<MenuActivatorNode>();
			// FindObjectsOfType skips inactive objects, so only nodes active at Awake are
			// collected.
			children =(from i in(FindObjectsOfType<MenuActivatorNode>()) select i).ToList();
		}
		void OnEnable()
		{
			foreach (MenuActivatorNode m in children)
			{
				m.gameObject.SetActive(true);
				m.Activated();
			}
		}
	}
}
