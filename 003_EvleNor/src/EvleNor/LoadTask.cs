/*
 * Describes one loading step shown by the progress HUD, with a name, extra info and an optional
 * progress value. Setting progress marks the task trackable and passes it to the HUD at once.
 */
using System.Threading.Tasks;

namespace EvleNor {
  public class LoadTask {
    public string taskName = "Task";
    public string metaInfo = "";
    public bool progressTrackable = false;
    public float progress = 0;
    public bool isComplete = false;
    public bool loadInBackground = false;

    public LoadTask(string taskName, string meta, bool progressTrackable = false, bool loadInBackground = false) {
      this.taskName = taskName;
      this.metaInfo = meta;
      this.progressTrackable = progressTrackable;
      this.loadInBackground = loadInBackground;
    }

    public void SetProgress(float progress) {
      this.progressTrackable = true;
      this.progress = progress;
      ProgressBarHUD.UpdateSubTask(this);
    }
  }
}
