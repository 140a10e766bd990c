/*
 * Moves a walking robot through a three-leg delivery. FetchProduct sends it to the shelf waypoint
 * for a product. OnTargetReached then spawns a box carrying that product's data at the shelf,
 * takes it to the dispensary drop-off, releases it, and heads back to the dock. The integer status
 * records which leg is under way (1 to the shelf, 2 to the dispensary, 0 to the dock), and
 * OnTargetReached chooses its action from it. Movement comes from the Walker base through
 * SetTarget, Go and Stop, and each next leg starts after a short delay in a coroutine. When a
 * drop-off is interpolated, Update slides the box into place and then makes it a physics object.
 */
using UnityEngine;
using System.Collections.Generic;
using EvleNor.Helpers;
using EvleNor;
using System;
using SydaNex;

namespace SydaNex
{
    public class DispensingRobot : Walker
    {
        /// <summary>
        /// 0 while heading to or resting at the dock, 1 on the way to the shelf, 2 while carrying
        /// the box to the dispensary; it starts at 0.
        /// </summary>
        protected int status;
        protected TakeableProduct product;
        /// <summary>
        /// The spawned box, kept from the shelf stage until the drop-off so that OnTargetReached
        /// and Update can move and release it.
        /// </summary>
        protected GameObject box;
        protected InteractiveNPC inpc;
        protected List<SpeechLine> orderReceivedSpeech, orderCollectedSpeech, orderDeliveredSpeech, returningSpeech, dockedSpeech;

        public GameObject boxPrefab;
        public Transform boxDropOff;
        protected AudioSource audioSource;
        public AudioClip startClip, reachedClip, deliveredClip, returningClip, dockClip;
        public string robotDispensaryWaypoint = "Robot Dispensary Waypoint";
        public bool interpolate = true;
        /// <summary>
        /// Non-null only while a drop-off slide is running; Update clears it once the slide is
        /// finished.
        /// </summary>
        protected Vector3Interpolater interp;
        public float powerUpDelay = 2.5f;
        public Transform robotDockedFaceTarget;
        public SpawnPoint sp;

        public GameObject[] thrusters;

        protected override void Awake()
        {
            inpc = GetComponent<InteractiveNPC>();

            if (inpc == null)
            { // if we don't have an InteractiveNPC
                Debug.Log("DispensingRobot::Awake::Couldn't find InteractiveNPC component. Robot won't be able to talk.");
            }
            else
            {
                // Each stage gets a one-line speech list built at runtime, pairing its text with
                // the clip set in the inspector. The lists are built only when an InteractiveNPC
                // is present, which matches the null checks on inpc elsewhere.
                orderReceivedSpeech = new List<SpeechLine>();
                SpeechLine t = ScriptableObject.CreateInstance<SpeechLine>();
                t.text = "Received!";
                t.voice = startClip;
                orderReceivedSpeech.Add(t);

                orderDeliveredSpeech = new List<SpeechLine>();
                SpeechLine t2 = ScriptableObject.CreateInstance<SpeechLine>();
                t2.text = "Delivered!";
                t2.voice = deliveredClip;
                orderDeliveredSpeech.Add(t2);

                orderCollectedSpeech = new List<SpeechLine>();
                SpeechLine t3 = ScriptableObject.CreateInstance<SpeechLine>();
                t3.text = "Collected!";
                t3.voice = reachedClip;
                orderCollectedSpeech.Add(t3);

                dockedSpeech = new List<SpeechLine>();
                SpeechLine t4 = ScriptableObject.CreateInstance<SpeechLine>();
                t4.text = "Charging!";
                t4.voice = dockClip;
                dockedSpeech.Add(t4);

                returningSpeech = new List<SpeechLine>();
                SpeechLine t5 = ScriptableObject.CreateInstance<SpeechLine>();
                t5.text = "Returning!";
                t5.voice = returningClip;
                returningSpeech.Add(t5);
            }

            if (audioSource == null)
            {
                audioSource = this.GetComponent<AudioSource>();
            }

            if (audioSource == null)
            {
                // Added only when the object has no AudioSource of its own.
                audioSource = this.gameObject.AddComponent<AudioSource>();
                audioSource.spatialBlend = 1; // 3D!
                audioSource.loop = false;
                audioSource.playOnAwake = false;
            }


            if (sp == null)
            {
                Debug.LogError("DispensingRobot::Awake::You must set the spawn point (sp) for the robot hand in the inspector!");
            }

            // The Walker's own Awake runs last, after this component's fields are prepared.
            base.Awake(); // Walker Awake
        }

        public void FetchProduct(TakeableProduct product, string robotDispensaryWaypointName, Transform boxDropOffPoint)
        {
            this.product = product;
            // The shelf number picks the waypoint by name; for example, shelf 3 leads to "Shelf 3
            // Waypoint".
            string index = product.shelf.ToString();
            // The menu's waypoint name and drop-off replace the inspector values for this delivery
            // and later ones.
            this.robotDispensaryWaypoint = robotDispensaryWaypointName;
            this.boxDropOff = boxDropOffPoint;
            animator.SetBool("Powered", true);

            // Clearing the facing target releases the robot from facing robotDockedFaceTarget,
            // which the dock stage set.
            this.facingTarget = null;

            animator.SetBool("Holding", false);
            GameObject go = GameObject.Find("Shelf " + index + " Waypoint");

            if (go != null)
            {
                Debug.Log("DispensingRobot::FetchProduct::Heading to " + go.name);
                // Stopping first cancels any leg in progress before the new target is set. Go is
                // delayed by powerUpDelay seconds (2.5 by default), so the robot starts moving
                // only after it powers up.
                this.Stop();
                this.SetTarget(go.transform);
                StartCoroutine(DelayedActions.Void(powerUpDelay, this.Go));

                // status becomes 1 only when the shelf waypoint exists; otherwise it keeps its old
                // value and the robot does not move.
                status = 1;

                if (inpc != null)
                {
                    inpc.npcText.SetSpeech(orderReceivedSpeech);
                }

                EvleNor.Globals.sessionManager.LogAction("dispensing robot fetching product", product.interactableItemName);
            }
            else
            {
                Debug.Log("DispensingRobot::FetchProduct::Could not find shelf waypoint Shelf " + index + " Waypoint");
            }
        }

        public override void OnTargetReached()
        {
            // The stage logic runs only while targetReached is still false, and
            // base.OnTargetReached runs afterwards in every case.
            if (!this.targetReached)
            { // on first time being invoked
                if (status == 0) // we reached the dock
                {
                    if (inpc != null)
                    {
                        inpc.npcText.SetSpeech(dockedSpeech);
                    }
                    this.animator.SetBool("Powered", false);
                    this.facingTarget = robotDockedFaceTarget;
                }
                else if (status == 1) // we reached the shelf
                {
                    if (this.sp != null)
                    {
                        // The box is parented to the spawn point, so it travels with the robot
                        // until it is dropped.
                        this.box = sp.Spawn(this.boxPrefab);
                        this.box.name = this.product.objectName;
                        this.box.transform.SetParent(this.sp.transform);

                        PhysicalTakeableProduct ptp = this.box.GetComponent<PhysicalTakeableProduct>();
                        // Awake is called again after CopyFrom so the box sets itself up from the
                        // copied product data. The flags make the box usable only with other
                        // things, not examinable or usable on its own.
                        ptp.CopyFrom(this.product);
                        ptp.canExamine = false;
                        ptp.canUse = false;
                        ptp.canUseWith = true;
                        ptp.Awake();
                    }
                    else
                    {
                        Debug.LogError("DispensingRobot::COULDN'T SPAWN BOX, NO SPAWN POINT FOUND!");
                    }

                    if (inpc != null)
                    {
                        inpc.npcText.SetSpeech(this.orderCollectedSpeech);
                    }
                    animator.SetBool("Holding", true);

                    // After a pause the robot leaves towards the dispensary (GoToWaypoint sets the
                    // target and goes: SetTarget stops the coroutines, so a separate Go would not run).
                    StartCoroutine(DelayedActions.String(0.95f, this.GoToWaypoint, robotDispensaryWaypoint));         // Force return to Robot Dispensary Waypoint on a timeout

                    // Set after the departure is scheduled, so the next arrival is handled as the
                    // dispensary stage.
                    status = 2;
                }
                else if (status == 2) // we reached the dispensary (at the end)
                {
                    if (this.boxDropOff != null)
                    {
                        facingTarget = this.boxDropOff;
                        if (interpolate)
                        {
                            // start interpolation
                            this.interp = new Vector3Interpolater(Time.time, 0.5f, box.transform.position, this.boxDropOff.position);
                            box.transform.SetParent(null);
                        }
                        else
                        {
                            // clean up box
                            this.box.transform.position = this.boxDropOff.transform.position;
                            this.box.transform.rotation = Quaternion.Euler(0, 0, -90);
                            this.box.transform.SetParent(null);
                            // The Rigidbody and BoxCollider are added only at release, so the box
                            // falls and collides only after it leaves the robot.
                            Rigidbody b = this.box.AddComponent<Rigidbody>();
                            b.drag = 0.1f;
                            b.angularDrag = 0.1f;
                            animator.SetBool("Holding", false);
                            this.box.AddComponent<BoxCollider>();
                        }
                    }
                    else
                    {
                        Debug.Log("DispensingRobot::OnTargetReached::Box drop off position unknown. Cannot drop box.");
                    }

                    if (inpc != null)
                    {
                        inpc.npcText.SetSpeech(this.orderDeliveredSpeech);
                    }

                    // Same as the shelf stage: after a pause, back to the dock.
                    StartCoroutine(DelayedActions.String(0.95f, this.GoToWaypoint, "Robot Dock Waypoint"));         // Force return to Robot Dock Waypoint on a timeout

                    // Set back to 0, so the next arrival, at the dock, powers the robot down and
                    // turns it toward robotDockedFaceTarget.
                    status = 0;
                }
            }
            base.OnTargetReached();
        }

        void Update()
        {
            // While the slide runs, the box takes the interpolated position each frame.
            if (this.interp != null && this.interp.isActive())
            {
                box.transform.position = interp.CurrentValue();
            }

            if (this.interp != null && !this.interp.isActive())
            {
                // interp is cleared before the cleanup so the Rigidbody and BoxCollider are added
                // only once, on the first frame after the slide ends. The cleanup matches the
                // non-interpolated release except for the position.
                this.interp = null;
                // do cleanup for box
                this.box.transform.rotation = Quaternion.Euler(0, 0, -90);
                Rigidbody b = this.box.AddComponent<Rigidbody>();
                this.box.AddComponent<BoxCollider>();
                b.drag = 0.1f;
                b.angularDrag = 0.1f;
                animator.SetBool("Holding", false);
            }
        }
        
        void ActivateThrusters()
        {
            // Flips each thruster's active state, so two calls restore the starting state.
            foreach (GameObject go in thrusters)
            {
                if (go.activeSelf)
                {
                    go.SetActive(false);
                }
                else
                {
                    go.SetActive(true);
                }
            }
        }

        protected void GoToWaypoint(string waypointName)
        {
            GameObject go = GameObject.Find(waypointName);
            if (go != null)
            {
                this.SetTarget(go.transform);
                this.Go();
            }
            else
            {
                // A missing waypoint deactivates the whole robot; DispensingComputerMenu looks up
                // a robot again the next time it is opened.
                Debug.Log("DispensingRobot::GoToWaypoint::Could not find waypointName, disabling.");
                this.gameObject.SetActive(false);
            }
        }

    }
}
