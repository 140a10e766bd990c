using System.Collections;
using UnityEngine;
using ImaginationOverflow.UniversalDeepLinking;
using System.IO;
using System;


namespace EvleNor
{
  public class DeepLinkController : MonoBehaviour
  {
    public static int deepLinkedScenarioID = -1;

    #if UNITY_STANDALONE
    private void Awake()
    {
      System.String deferredProvider = Application.dataPath + "/StreamingAssets/LinkReader/SydaNexLinkReader.exe";
      deferredProvider = deferredProvider.Replace("/", "\\");
      Debug.Log("Windows Standalone Build Confirmed.  Using deferred LinkProvider = " + deferredProvider);
      ImaginationOverflow.UniversalDeepLinking.LinkProviderFactory.DeferredExePath = deferredProvider;
    }
    #endif

    private void Start()
    {
      StartCoroutine(RegisterLinkActivated());
    }

    protected IEnumerator RegisterLinkActivated()
    {
      while (ScenarioManager.downloadedManifest == false)
      {
        yield return new WaitForSeconds(0.2f);
      }

      DeepLinkManager.Instance.LinkActivated += Instance_LinkActivated;

      StartCoroutine(CheckForMessage());

      yield return null;
    }

    private void Instance_LinkActivated(LinkActivation s)
    {
      Debug.Log("Deeplink activation: " + s.RawQueryString);
      if (s.QueryString.ContainsKey("scenarioID"))
      {
        var scenarioIDstr = s.QueryString["scenarioID"];

        int scenarioID = -1;
        int.TryParse(scenarioIDstr, out scenarioID);

        if (ScenarioManager.downloadedManifest)
        {
          Debug.Log("DeepLinkActivated::Scenario manifest already loaded, loading " + scenarioID);
          ScenarioManifestItem scenario = ScenarioManager.allScenarios.Find(x => x.sims_id == scenarioID.ToString());

          if (scenario != null)
          {
            Scenario.StartLoadingScenario(scenario);
          }
          else
          {
            Menu.DisplayErrorMessage(I2.Loc.LocalizationManager.GetTranslation("ErrorMessage/Unknown Simulation"), "ErrorMessage/Error");
          }
        }
        else
        {
          Debug.Log("DeepLinkActivated::Scenario manifest not yet loaded, storing " + scenarioID + " for later load.");
          deepLinkedScenarioID = scenarioID;
        }
      }

      if (s.QueryString.ContainsKey("examAccessCode"))
      {
        var examAccessCodeStr = s.QueryString["examAccessCode"];
        Globals.webserverManager.GetExamDetails(examAccessCodeStr);
      }
    }

    private void OnDestroy()
    {
      DeepLinkManager.Instance.LinkActivated -= Instance_LinkActivated;
    }

    private IEnumerator CheckForMessage()
    {
      while (true)
      {
        yield return new WaitForSeconds(1);
        var file = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\launch_args.txt";
        if (File.Exists(file))
        {
          var joinCode = File.ReadAllText(file);
          Debug.Log("Found args: " + joinCode);
          File.Delete(file);
          string Link = joinCode;
          DeepLinkManager.Instance.ManuallyTriggerDeepLink(Link);
        }
      }
    }
  }
}
