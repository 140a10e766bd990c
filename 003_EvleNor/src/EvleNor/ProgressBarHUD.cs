using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// ProgressBarHUD.cs
    /// Provides a common interface for modules to share the same progress bar for tasks that 
    /// require stuff to be loaded upon scenario open or programming of controllers or whatever.
    /// Main use is to track when all assets are finished loading and close the progress bar menu.  
    /// </summary>
    public class ProgressBarHUD : HUD
    {
        public Slider taskProgressSlider;
        public GameObject subtaskGO;
        public Slider subtaskProgressSlider;
        public Text noteText; //Static text informing the user of what may or will happen
        private static Text subtaskLabel;
        protected const int SUBTASK_LABEL_LENGTH = 20; // constant for how long a task label can be

        /// <summary>
        /// All state is static and shared by every caller; the most recent instance drives the UI.
        /// </summary>
        private static List<LoadTask> loadTasks = new List<LoadTask>();
        private static ProgressBarHUD instance = null;
        protected static float noteTimer = 0f;
        protected static float NOTE_TIMEOUT = 5f;
        private static int totalTasksQueued = 0;
        private static int tasksCompleted = 0;

        protected void Awake()
        {
            // Only one HUD is kept; an earlier instance is closed and replaced by this one.
            if (instance != null)
            {
                instance.close(false);
                SPDebug.Log(this, "Multiple instances of ProgressBarHUD detected. This shouldn't happen. Using only most recent...");
            }

            if (taskProgressSlider == null || subtaskProgressSlider == null || subtaskGO == null)
            {
                Debug.LogError("ProgressBarHUD::Awake::Missing reference in prefab. The progress bar slider will not update properly!");
            }

            if (subtaskGO != null)
            {
                //Grab the sub-task label as being the 0th child of the subtask game object
                subtaskLabel = subtaskGO.transform.GetChild(0).GetComponent<Text>();
            }

            instance = this;
        }

        /// <summary>
        /// Updates the current sub-task text and progress bar
        /// </summary>
        /// <param name="t">Task for which the progress slider shapes into</param>
        public static void UpdateSubTask(LoadTask t)
        {
            //Task Progress maps onto the slider min-max values
            instance.subtaskProgressSlider.value = t.progress;
            // Labels are cut to SUBTASK_LABEL_LENGTH characters; a 30-character name shows its
            // first 20.
            if (t.taskName.Length > SUBTASK_LABEL_LENGTH)
            {
                subtaskLabel.text = t.taskName.Substring(0, SUBTASK_LABEL_LENGTH);
            }
            else
            {
                subtaskLabel.text = t.taskName;
            }

            // Progress at or above 0.999 counts as done, which absorbs float rounding short of 1.
            if(t.progress >= 0.999f)
            {
                CompleteTask(t);
            }
        }

        // returns true when all tasks are backgroundloaded tasks
        public static bool AllTasksAreBackgroundTasks()
        {
            foreach (LoadTask t in loadTasks)
            {
                if (t.loadInBackground == false) { return false; }
            }
            return true;
        }

        public static LoadTask AddTask(string name, string meta = "", bool progressTrackable = false, string note = "", bool loadInBackground = false)
        {
            // Names are looked up under the LoadTasks/ key prefix; the raw name is used if no
            // translation exists.
            string translation = LocalizationManager.GetTranslation("LoadTasks/" + name, true, 0, true, false, null, null, true);
            if (string.IsNullOrEmpty(translation))
            {
                translation = name; //if it doesn't exist - revert to base language (english)
            }

            LoadTask newTask = new LoadTask(translation, meta, progressTrackable, loadInBackground);

            loadTasks.Add(newTask);
            // The bar opens only once a foreground task is queued; background-only loads stay
            // hidden.
            if (!instance.isOpen && !AllTasksAreBackgroundTasks())
            {
                instance.open(true);
            }

            totalTasksQueued++;
            if (instance.taskProgressSlider != null)
            {
                instance.taskProgressSlider.maxValue = totalTasksQueued;
                //Ah ye poor unity documentation
                //Looking at the unity (5.3.6F1) UI component source code 
                //it appears the value is not greater than or equal to before setting the (min,max)Value
                //explaining why this little hack works for immediately updating the max bound.
                instance.taskProgressSlider.value = 0;
                instance.taskProgressSlider.value = tasksCompleted;
            }

            //If there is noteText and the timeout has completed ie. 5 seconds show new text
            if (note != "")
            {
                noteTimer = Time.time;
                instance.noteText.text = note;
            }
            else if (noteTimer + NOTE_TIMEOUT < Time.time)
            {
                instance.noteText.text = note;
            }
            
            Debug.Log("ProgressBarHUD::AddTask::Added Task " + name + "[" + meta + "]. There are " + loadTasks.Count + " tasks queued.");
            return newTask;
        }

        
        public static void CompleteTask(LoadTask task)
        {
            if (task != null)
            {
                // Completing a task that is unknown or already done is ignored, so the count never
                // rises twice.
                if (loadTasks.Contains(task))
                {
                    loadTasks.Remove(task);
                    task.isComplete = true;
                    
                    tasksCompleted++;
                    if (instance.taskProgressSlider != null)
                    {
                        instance.taskProgressSlider.value = tasksCompleted;
                        if (subtaskLabel.text == task.taskName)
                        {
                            subtaskLabel.text = "";
                            instance.subtaskProgressSlider.value = 0f;
                        }

                    }
                    // Once the last task finishes, the bar closes and the counters reset so the
                    // next batch starts from zero.
                    if (loadTasks.Count == 0)
                    {
                        if (instance.isOpen) { instance.close(true, false); }
                        ResetCount();

                    }
                    else
                    {
                        // The label moves on to the next remaining task.
                        subtaskLabel.text = loadTasks[0].taskName;
                    }
                    string tasksInfo = string.Join(",", loadTasks.Select(x => x.ToString()).ToArray());
                    Debug.Log("ProgressBarHUD::CompleteTask::Completed task " + task.taskName + "[" + task.metaInfo + "]. There are " + loadTasks.Count + " tasks remaining. [" + tasksInfo + "]");
                }
            }
        }

        public static void ResetCount()
        {

            totalTasksQueued = 0;
            tasksCompleted = 0;
            loadTasks.Clear();
            if(instance.isOpen) { instance.close(false); }
            Debug.Log("ProgressBarHUD::ResetCount::Reset all tasks.");
        }
    }
}
