/*
 * Walker that holds a lying animation override, a bed and lying flags; no behaviour is defined
 * here.
 */
using UnityEngine;
using EvleNor;
using UnityEngine.AI;

namespace HospitalSim {
    public class PatientWalker : Walker {
        public EvleNor.Helpers.AnimationOverrider lyingAO;
        public InteractiveBed bed;
        public bool lying = true;
        private bool oldLying = true;
    }
}
