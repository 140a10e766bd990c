/*
 * Extends the feedback form's player info step. After the base handler runs, it acts only if the
 * current report has this collector's section. It adds the username and email when they are
 * non-empty, then always adds the gamer-controls setting and the build number.
 */
using EasyFeedback;
using EvleNor;
using UnityEngine;

public class EvleNorPlayerInfoCollector : PlayerInfoCollector
{
    public override void FormSubmitted()
    {
        base.FormSubmitted();

        if (Form.CurrentReport.HasSection(SectionTitle))
        {
            // Add the username and e-mail when they are set.
            if (!string.IsNullOrEmpty(Globals.authenticationInfo?.username))
            {
                Form.CurrentReport[SectionTitle].AppendLine($"Username: {Globals.authenticationInfo.username}");
            }

            if (!string.IsNullOrEmpty(Globals.authenticationInfo?.email))
            {
                Form.CurrentReport[SectionTitle].AppendLine($"Email: {Globals.authenticationInfo.email}");
            }

            Form.CurrentReport[SectionTitle].AppendLine($"Gamer Controls: {ControlSettingsMenu.gamerControls}");

            Form.CurrentReport[SectionTitle].AppendLine($"Build number: {BuildInfo.buildNumber}");
        }
    }
}
