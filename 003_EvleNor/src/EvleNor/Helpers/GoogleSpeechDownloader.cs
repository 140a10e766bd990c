/*
 * Queues text-to-speech requests to GCTextToSpeech one at a time, tracks their progress on a
 * single ProgressBarHUD task and saves the returned audio to disk. MakeRequest waits until no
 * request is active, subscribes the caller's success and failure handlers to the plugin's events
 * and starts synthesis. RequestCompleted must be called once per request to unsubscribe those
 * handlers, free the slot and advance the progress bar. All counters and the stored handlers are
 * static and shared by every caller.
 */
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;

using System;
using System.Collections;
using System.IO;

using UnityEngine;

namespace EvleNor.Helpers
{

    // handles calling the GoogleTranslation asset
    // see GoogleTranslateBuffer for comments.
    public static class GoogleSpeechDownloader
    {
        const int MaxConcurrentRequests = 1;

        const float RequestTimeout = 10f; // seconds

        static int requestsActive = 0;
        static LoadTask synthesizeTask;
        static int totalRequestsQueued;
        static int requestsCompleted;

        public static IEnumerator MakeRequest(Voice _currentVoice, string content, Action<FrostweepGames.Plugins.GoogleCloud.TextToSpeech.PostSynthesizeResponse, long> SuccessCallback, Action<string, long> FailureCallback)
        {
            totalRequestsQueued++;
            if (synthesizeTask == null) synthesizeTask = ProgressBarHUD.AddTask("Synthesize", content, true);

            // Coroutines run on the main thread, so this check and the increment below happen with
            // no yield between them, letting only one waiting request through when the slot frees.
            while (requestsActive >= MaxConcurrentRequests)
            {
                yield return null;
            }



            // Since one request is allowed at a time, these fields hold the active request's
            // handlers so that RequestCompleted can remove them.
            sCallback = SuccessCallback;
            fCallback = FailureCallback;

            requestsActive++;
            GCTextToSpeech.Instance.SynthesizeSuccessEvent += sCallback;
            GCTextToSpeech.Instance.SynthesizeFailedEvent += fCallback;

            GCTextToSpeech.Instance.Synthesize(
                content,
                new VoiceConfig
                {
                    gender = _currentVoice.ssmlGender,
                    languageCode = _currentVoice.languageCodes[0],
                    name = _currentVoice.name
                });
        }

        static Action<FrostweepGames.Plugins.GoogleCloud.TextToSpeech.PostSynthesizeResponse, long> sCallback;
        static Action<string, long> fCallback;

        public static void RequestCompleted()
        {
            GCTextToSpeech.Instance.SynthesizeSuccessEvent -= sCallback;
            GCTextToSpeech.Instance.SynthesizeFailedEvent -= fCallback;
            sCallback = null;
            fCallback = null;

            requestsActive--;
            requestsCompleted++;

            if (synthesizeTask != null)
            {
                // E.g. 3 of 4 queued requests done gives 0.75; at 4 of 4 the counters reset and
                // the task is closed.
                synthesizeTask.SetProgress((float)requestsCompleted / (float)totalRequestsQueued);
                if (requestsCompleted >= totalRequestsQueued)
                {
                    Reset();
                }
            }
        }

        static void Reset()
        {
            totalRequestsQueued = 0;
            requestsCompleted = 0;
            requestsActive = 0;
            if (synthesizeTask != null) ProgressBarHUD.CompleteTask(synthesizeTask);
            synthesizeTask = null;

        }

        public static void WriteVoiceData(PostSynthesizeResponse response, string directory, string filename)
        {
            // audioContent is base64 text, and the decoded bytes are written unchanged.
            byte[] decodedData = Convert.FromBase64String(response.audioContent);


            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string fullPath = "";

            // Create the file
            try
            {
                // Path.Combine can throw on invalid path characters; the write is then skipped
                // after logging.
                fullPath = Path.Combine(directory, filename);
            }
            catch (Exception)
            {
                Debug.LogError("GoogleSpeechDownloader::WriteVoiceData::Could not combine path - invalid path characters? " + directory + " + " + filename);
                return;
            }

            if (File.Exists(fullPath)) Debug.LogWarning("GoogleSpeechDownloader::WriteVoiceData::Trying to write to file that already exists. File will be overwritten. " + fullPath);

            File.WriteAllBytes(fullPath, decodedData);
            Debug.Log("GoogleSpeechDownloader::Saved " + fullPath);
        }

    }

}
