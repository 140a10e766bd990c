/*
 * Each frame, replaces the %%sessionid%% placeholder in this object's Text with the session id
 * once one exists.
 */
using EvleNor;
using UnityEngine;
using UnityEngine.UI;

public class SessionGrabber : MonoBehaviour
{
    Text t1;
    void Start()
    {
        t1 = GetComponent<Text>();
    }

    void Update()
    {
        if (t1 != null && Globals.authenticationInfo.sessionId != null)
        {
            t1.text = t1.text.Replace("%%sessionid%%", Globals.authenticationInfo.sessionId);
        }
    }
}
