/*
 * Shows this node only when the linked menu's current version request reports a newer version;
 * otherwise, or when either is null, hides it.
 */
using EvleNor;
namespace SydaNex
{
public class UpdateSimActivator : MenuActivatorNode
{
    public NewVersionMenu menu;

    public override void Activated()
    {
        if(menu != null && menu.currentVersionRequest != null && menu.currentVersionRequest.newVersionAvailable)
        {
            this.gameObject.SetActive(true);
        } else
        {
            this.gameObject.SetActive(false);
        }
    }
}

}
