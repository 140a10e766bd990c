/*
 * A menu that, on Awake, builds a Windows version request from the webserver settings and runs it.
 * GetNewVersion opens the URL that the request holds.
 */
using EvleNor;
using UnityEngine;
using UnityEngine.UI;

public class NewVersionMenu : Menu
{
    public CurrentVersionRequest currentVersionRequest;
    protected virtual void Awake()
    {
        CheckForUpdate();
        base.Awake();
    }

    public void CheckForUpdate()
    {
        currentVersionRequest = CurrentVersionRequest.Create
        (
            Globals.webserverManager.ApiCallBaseUrl,
            Globals.webserverManager.simulationID,
            "Windows"
        );
        WebserverManager.RunWebRequest(currentVersionRequest);
    }

    public void GetNewVersion()
    {
        Application.OpenURL(currentVersionRequest.newVersionURL);
    }
}
