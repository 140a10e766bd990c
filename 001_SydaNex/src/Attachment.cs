/*
 * Moves a tagged scene object, such as a pulse oximeter or a cuff, onto a mount point on a patient
 * character, and can later put it back where it was. LoadFromXml and ToXml carry only the type and
 * the isAttached flag. Apply compares isAttached with alreadyAttached to decide whether to attach,
 * detach or do nothing. Attaching also points the nearest vitals monitor at the patient. The
 * object's first parent, local position and rotation are kept so Detach and Reset can restore
 * them.
 */
using System.Xml;
using EvleNor;
using EvleNor.Helpers;
using UnityEngine;

namespace SydaNex
{
    public class Attachment : ScriptableObject
    {
        /// <summary>
        /// Values start at 1, so PulseOximeter is stored as 1, BloodPressureCuff as 2 and so on.
        /// LoadFromXml casts the stored integer straight back.
        /// </summary>
        public enum Types { PulseOximeter = 1, BloodPressureCuff, IntubationMouthpiece, OxygenMask, SurgicalMask, FaceShield, IVCannula, ECGProbe1};
        public Types type;
        public bool isAttached;
        /// <summary>
        /// Set to true once Attach has moved an object, which lets Apply tell the requested state
        /// from the state already in the scene.
        /// </summary>
        protected bool alreadyAttached;
        /// <summary>
        /// Recorded on the first successful Attach only, so later attaches keep the object's
        /// original home.
        /// </summary>
        protected Transform originalParent;
        protected Vector3 originalLocalPosition;
        protected Quaternion originalLocalRotation;
        protected GameObject chosen;
        protected PharmacyPatientNPC npc;
        protected string tag = "";
        protected InteractiveVitalsMonitor currentVitalsMonitor;

        public void LoadFromXml(XmlNode n)
        {
            int v = XmlHelper.CheckAndSetInt(n, "@type", false);
            // The integer is cast without a range check. A value outside the enum reaches the
            // default case in Apply and is logged there.
            type = (Types)v;

            isAttached = XmlHelper.CheckAndSetBool(n, "@isAttached", false);
        }

        public XmlNode ToXml(XmlHelper xmlOut)
        {
            XmlNode node = xmlOut.CreateElement("attachment");

            xmlOut.AddAttribute(node, "type", ((int)type).ToString());
            xmlOut.AddAttribute(node, "isAttached", isAttached.ToString());

            return node;
        }

        public void Apply(PharmacyPatientNPC npc)
        {
            this.npc = npc;

            // Only the change from detached to attached does work here, so calling Apply again
            // while already attached does nothing. The else branch handles the reverse change.
            if (isAttached && !alreadyAttached)
            {
                InteractiveVitalsMonitor[] monitors = FindObjectsOfType<InteractiveVitalsMonitor>();
                // Picks the monitor closest to the patient. The field is not cleared first, so if
                // no monitor is found, a monitor chosen by an earlier call is still used.
                float shortestDist = float.MaxValue;

                foreach (InteractiveVitalsMonitor m in monitors)
                {
                    float distance = Vector3.Distance(m.transform.position, npc.transform.position);

                    if(distance < shortestDist)
                    {
                        shortestDist = distance;
                        currentVitalsMonitor = m;
                    }
                }

                if(currentVitalsMonitor != null)
                {
                    currentVitalsMonitor.SetCurrentPatient(npc);
                }
                
                switch (type)
                {
                    case Types.PulseOximeter:
                        if (npc.pulseOximeterMountPoint != null)
                        {
                            Attach("PulseOximeter", npc.pulseOximeterMountPoint, Vector3.zero, Quaternion.Euler(90, 0, 0));
                        }
                        else
                        {
                            Debug.LogError("Attachment::Apply::Attempted to add a pulse oximeter, but no mount point was set!");
                        }
                        break;

                    case Types.BloodPressureCuff:
                        if (npc.bpCuffMountPoint != null)
                        {
                            Attach("BloodPressureCuff", npc.bpCuffMountPoint, new Vector3(0, 0.05f, 0), Quaternion.Euler(0, 100, 0));
                        }
                        else
                        {
                            Debug.LogError("Attachment::Apply::Attempted to add a blood pressure cuff, but no mount point was set!");
                        }
                        break;

                    case Types.OxygenMask:
                        if (npc.oxygenMaskMountPoint != null)
                        {
                            Attach("OxygenMask", npc.oxygenMaskMountPoint, new Vector3(0, 0.067f, 0), Quaternion.Euler(180, 90, 0));
                        }
                        else
                        {
                            Debug.LogError("Attachment::Apply::Attempted to add oxygen mask, but no mount point was set!");
                        }
                        break;

                    case Types.IVCannula:
                        if (npc.IVCannulaMountPoint != null)
                        {
                            Attach("IVCannula", npc.IVCannulaMountPoint, new Vector3(-0.03f, 0.04f, 0), Quaternion.Euler(0, 0, 0));
                        }
                        else
                        {
                            Debug.LogError("Attachment::Apply::Attempted to add IV Cannula, but no mount point was set!");
                        }
                        break;

                    // The mouthpiece uses the oxygen mask mount point and the objects tagged
                    // Ventilator.
                    case Types.IntubationMouthpiece:
                        if (npc.oxygenMaskMountPoint != null)
                        {
                            Attach("Ventilator", npc.oxygenMaskMountPoint, new Vector3(0, -0.003f, -0.094f), Quaternion.Euler(-90, 0, 0));
                        }
                        else
                        {
                            Debug.LogError("Attachment::Apply::Attempted to add Intubation mouthpiece, but no mount point was set!");
                        }
                        break;

                    case Types.ECGProbe1:
                        if (npc.ecgProbe1MountPoint != null)
                        {
                            Attach("ECGProbe1", npc.ecgProbe1MountPoint, new Vector3(0f, -0.12f, 0.1f), Quaternion.Euler(-90f, 0f, 0f));
                        }
                        else
                        {
                            Debug.LogError("Attachment::Apply::Attempted to add ECG probe, but no mount point was set!");
                        }
                        break;

                    // SurgicalMask and FaceShield have no case, so they end up here and are logged
                    // as unhandled.
                    default:
                        Debug.LogError("Attachment::Attach::Unhandled attachment type " + type.ToString());
                        break;
                }
            }
            else
            {
                if (!isAttached && alreadyAttached)
                {
                    Detach();
                }
            }

        }

        protected void Attach(string tag, Transform mountPoint, Vector3 localPosition, Quaternion localRotation)
        {
            this.tag = tag;
            
            // Every object with this tag is a candidate, and the one closest to the mount point is
            // chosen. If none carry the tag, chosen stays null and only an error is logged.
            GameObject[] g = GameObject.FindGameObjectsWithTag(tag);
            chosen = null;
            float distance = float.MaxValue;
            
            foreach (GameObject g2 in g)
            {
                float d2 = Vector3.Distance(g2.transform.position, mountPoint.position);
                if (d2 < distance)
                {
                    chosen = g2;
                    distance = d2;
                }
            }

            if (chosen != null)
            {

                // Guards the saved home so that reattaching an object does not overwrite it with
                // the mount point it already hangs from.
                if (originalParent == null)
                {
                    originalParent = chosen.transform.parent;
                    originalLocalPosition = chosen.transform.localPosition;
                    originalLocalRotation = chosen.transform.localRotation;
                }

                alreadyAttached = true;

                // After reparenting, the offsets are in the mount point's local space. For the
                // blood pressure cuff that means 0.05 up the mount's y axis and a 100 degree turn
                // around it.
                chosen.transform.SetParent(mountPoint);
                chosen.transform.localPosition = localPosition;
                chosen.transform.localRotation = localRotation;

                Debug.Log("Attachment::Attach::Attached " + tag + " to " + npc.id);
            }
            else
            {
                Debug.LogError("Attachment::Attach::Could not find a " + tag + " in the scene to attach to!");
            }

        }

        protected void Detach()
        {
            // Restores only when an object was chosen and a parent was recorded; otherwise nothing
            // changes and alreadyAttached stays true. On success isAttached is cleared as well, so
            // a later Apply will not reattach the object.
            if(chosen != null && originalParent != null)
            {
                chosen.transform.SetParent(originalParent);
                chosen.transform.localPosition = originalLocalPosition;
                chosen.transform.localRotation = originalLocalRotation;
                alreadyAttached = false;
                isAttached = false;
                Debug.Log("Attachment::Detach::Detached " + tag + " from " + npc.id);
            }
        }

        /// <summary>
        /// Returns any attached object to its saved place, and does nothing if nothing was
        /// attached.
        /// </summary>
        public void Reset()
        {
            Detach();
        }

    }
}
