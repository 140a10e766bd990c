/*
 * Scene objects that MenuActivator re-enables; subclasses may extend Activated.
 */
using UnityEngine;

namespace EvleNor
{
	public class MenuActivatorNode : MonoBehaviour {

		public virtual void Activated()
		{
			gameObject.SetActive(true);
		}
	}
}
