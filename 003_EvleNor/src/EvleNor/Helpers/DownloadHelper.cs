/*
 * Fetches files over the web into local paths, unzips downloaded archives and runs web requests,
 * reporting each step as a task on ProgressBarHUD. The two download coroutines share one pattern:
 * they poll the request each frame to feed the progress bar and close the task. Then they either
 * write the bytes to localFilename or, on failure, fall back on the file already there. Their
 * Callback runs on success or when a fallback file exists; otherwise it is skipped and an error
 * message is shown. DoUnzip is synchronous and deletes the archive only after a successful
 * extraction.
 */
using I2.Loc;

using System;
using System.Collections;
using System.IO;

using UnityEngine;
using UnityEngine.Networking;

namespace EvleNor.Helpers
{
    public class DownloadHelper : MonoBehaviour
    {

        // Download a file from the web. let the user know it's happening. 
        // callback when the file is fully downloaded.
        // used by scenario retrieval with a Responses.

        static int[] progress = new int[1];

        /// <summary>
        /// Must be started as a coroutine; Callback runs after the file is written or the existing
        /// copy is accepted.
        /// </summary>
        public static IEnumerator DownloadFile(string downloadPath, string localFilename, Action Callback)
        {
            bool doCallback = true;

            Debug.Log("DownloadHelper::DownloadFile:: Downloading " + downloadPath);
            LoadTask loadTask = ProgressBarHUD.AddTask("Download file", localFilename, true);

            using (UnityWebRequest www = UnityWebRequest.Get(downloadPath))
            {
                UnityWebRequestAsyncOperation fileRequest = www.SendWebRequest();

                while (!fileRequest.isDone)
                {
                    loadTask.SetProgress(fileRequest.progress);
                    yield return null;
                }

                yield return new WaitForEndOfFrame();
                ProgressBarHUD.CompleteTask(loadTask);


                // Any request error leads here, and an older copy at localFilename is used as it
                // is.
                if (www.error != null) // Error status, but ignoring for now.
                {
                    Debug.Log("DownloadHelper::DownloadFile::Error downloading:  " + www.error);
                    Debug.Log("DownloadHelper::DownloadFile::Falling back on existing file.");

                    if (!File.Exists(localFilename))
                    {
                        Debug.LogError("DownloadHelper::DownloadFile::Couldn't fall back on existing file. File doesn't exist! " + localFilename);
                        Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("ErrorMessage/Internet file not open") + "\n" + downloadPath);
                        doCallback = false;
                    }

                }
                else
                {
                    if (File.Exists(localFilename))
                        File.Delete(localFilename);

                    // Only '/' counts as a separator: for "data/scen/a.zip" the folder "data/scen"
                    // is created if missing, while a path using only backslashes skips this step.
                    if (localFilename.Contains("/")) // has a path
                    {
                        string folder = localFilename.Substring(0, localFilename.LastIndexOf("/"));
                        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                    }

                    FileStream fs = new FileStream(localFilename, FileMode.Create);
                    fs.Write(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
                    fs.Close(); fs.Dispose();

                    doCallback = true;
                }

                www.Dispose();
            }

            if (doCallback) Callback();

            yield return null;

        }

        /// <summary>
        /// Polls request.payload each frame and leaves the loop only once it is non-null, so the
        /// request must set it even when it fails. Status codes outside 200-299, e.g. 404, count as
        /// failure and take the fallback path.
        /// </summary>
        public static IEnumerator DownloadFileViaSessionedRequest(SimWebRequest request, string localFilename, Action Callback)
        {
            bool doCallback = true;

            LoadTask loadTask = ProgressBarHUD.AddTask("Download file", localFilename, true);

            while (request.payload == null)
            {
                loadTask.SetProgress(request.progress);
                yield return null;
            }

            ProgressBarHUD.CompleteTask(loadTask);


            if (request.status < 200 || request.status >= 300) // Error status, but ignoring for now.
            {
                Debug.Log("DownloadHelper::DownloadFile::Error downloading");
                Debug.Log("DownloadHelper::DownloadFile::Falling back on existing file.");

                if (!File.Exists(localFilename))
                {
                    Debug.LogError("DownloadHelper::DownloadFile::Couldn't fall back on existing file. File doesn't exist! " + localFilename);
                    Menu.DisplayErrorMessage("Internet connectivity problem!\nCould not open file!\n");
                    doCallback = false;
                }

            }
            else
            {
                if (File.Exists(localFilename))
                    File.Delete(localFilename);

                if (localFilename.Contains("/")) // has a path
                {
                    string folder = localFilename.Substring(0, localFilename.LastIndexOf("/"));
                    if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                }

                FileStream fs = new FileStream(localFilename, FileMode.Create);
                fs.Write(request.payload, 0, request.payload.Length);
                fs.Close(); fs.Dispose();

                doCallback = true;
            }

            if (doCallback) Callback();

            yield return null;
        }

        // Unzip a file with friendship/sanity preservation.
        public static bool DoUnzip(string localFilename, string folder)
        {
            // Only names ending in lowercase .zip and longer than that suffix are unpacked;
            // anything else, e.g. "a.ZIP" or ".zip", returns false with no side effects.
            if (localFilename.Length > 4 && localFilename.Substring(localFilename.Length - 4) == ".zip")
            {
                LoadTask task = ProgressBarHUD.AddTask("Unzip file", localFilename, false);

                int resultCode = ZipArchiveExtensions.ExtractToDirectory(localFilename, folder, true);
                ProgressBarHUD.CompleteTask(task);

                Debug.Log("Scenario::DoUnzip:: " + localFilename + " extracting to " + folder + ":: resultCode[" + resultCode + "]");

                // ExtractToDirectory returns -1 or -2 on failure, so the archive is kept and false
                // is returned; any entries written before the failure remain on disk.
                if (resultCode < 0)
                {
                    Debug.LogError("Failed to unpack " + localFilename + "! It has been left in place for inspection.");

                    return false;
                }

                // Removed only after a clean extraction, so a true result means the zip is gone.
                if (File.Exists(localFilename)) File.Delete(localFilename);

                return true;
            }

            return false;
        }

        // Utility method for Unity web requests. Executes the method passed in as a parameter when complete.
        public static IEnumerator WaitForRequest(UnityWebRequest www, Action<UnityWebRequest> finishMethod)
        {

            LoadTask task = ProgressBarHUD.AddTask("Download file", www.url, true);

            if (www.url.Contains("file:////"))
            {
                www.url = www.url.Replace("file:////", "file:///");
            }


            UnityWebRequestAsyncOperation request = www.SendWebRequest();

            while (!request.isDone)
            {
                task.SetProgress(request.progress);
                yield return null;
            }

            yield return www.isDone;

            ProgressBarHUD.CompleteTask(task);
            yield return new WaitForEndOfFrame();



            // finishMethod runs only when there is no error; on failure the error is logged and
            // shown in a message box instead, and the caller gets no callback.
            if (www.error == null)
            {
                finishMethod(www);
            }
            else
            {
                Debug.Log("Response::WWW LOAD (" + www.url + ") FAILED: " + www.error);
                Menu.DisplayErrorMessage("Failed to load " + www.url + "\n" + www.error);
            }


        }

    }



}
