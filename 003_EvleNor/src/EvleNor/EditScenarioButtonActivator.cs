/*
 * Activation shows this object only outside a free trial when hideIfFreeTrial is true, and only
 * during one when it is false. Awake keeps the latest instance in a static field.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

namespace EvleNor {
    public class EditScenarioButtonActivator : MenuActivatorNode
    {
        public static EditScenarioButtonActivator instance;
        public bool hideIfFreeTrial = true;


        protected virtual void Awake() {
            instance = this;
        }

        public override void Activated() {
            if (Globals.sessionManager.isFreeTrial) {
                gameObject.SetActive(!hideIfFreeTrial);
            } else {
                gameObject.SetActive(hideIfFreeTrial);
            }
        }
    }
}
