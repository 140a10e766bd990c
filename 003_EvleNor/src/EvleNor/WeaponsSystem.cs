/*
 * Resolves the left and right hand bones used as weapon mounts when none are assigned in the
 * inspector. Each hand is looked up by its mixamorig bone path directly under this transform, then
 * under an Armature child, and an error is logged when both lookups fail; mounts already set are
 * left as they are.
 */
using UnityEngine;

namespace EvleNor {
	public class WeaponsSystem : MonoBehaviour {
		public Transform leftHandWeaponMount, rightHandWeaponMount;

		protected virtual void Awake() {
			if( leftHandWeaponMount == null ) {
				// transform.Find follows a slash-separated path of child names from this
				// transform, so the bones must sit at exactly this hierarchy.
				leftHandWeaponMount = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm/mixamorig:LeftForeArm/mixamorig:LeftHand");
				if( leftHandWeaponMount == null) {
					leftHandWeaponMount = transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm/mixamorig:LeftForeArm/mixamorig:LeftHand");
				}
			}
			if ( leftHandWeaponMount == null ) {
				Debug.LogError("WeaponsSystem::Awake::Couldn't find left hand mount point on " + gameObject.name);
			}
			if( rightHandWeaponMount == null ) {
				rightHandWeaponMount = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm/mixamorig:RightHand");
				if( rightHandWeaponMount == null ) {
					rightHandWeaponMount = transform.Find("Armature/mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm/mixamorig:RightHand");
				}
			}
			if ( rightHandWeaponMount == null ) {
				Debug.LogError("WeaponsSystem::Awake::Couldn't find right hand mount point on " + gameObject.name);
			}
		}

	}
}
