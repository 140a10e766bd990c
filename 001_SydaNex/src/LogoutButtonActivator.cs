using EvleNor;

namespace SydaNex
{
    // Hides the logout button when no user is logged in
    public class LogoutButtonActivator : MenuActivatorNode
    {
        public override void Activated()
        {
            // Only ever hides. The button is never re-shown here, and nothing changes when the
            // session manager is missing.
            if (Globals.sessionManager != null && (Globals.sessionManager.username == null || Globals.sessionManager.username == ""))
            {
                gameObject.SetActive(false);
            }
        }
    }
}
