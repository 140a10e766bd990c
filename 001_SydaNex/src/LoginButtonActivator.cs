using EvleNor;

namespace SydaNex
{
    // Hides the login button once a user is logged in
    public class LoginButtonActivator : MenuActivatorNode
    {
        public override void Activated()
        {
            // Hidden only for a non-empty username. A missing session manager counts as logged
            // out.
            if (Globals.sessionManager != null && Globals.sessionManager.username != null && Globals.sessionManager.username.Length > 0)
            {
                gameObject.SetActive(false);
                return;
            }

            // Shown again on every activation when no user is present.
            gameObject.SetActive(true);
        }
    }
}
