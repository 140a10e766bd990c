using I2.Loc;

using System.Collections;

namespace EvleNor.Helpers
{
    // There is a quota for google translation in I2
    // this wraps around it to buffer the requests and limit concurrency.
    public static class GoogleTranslateBuffer
    {

        const int MaxConcurrentRequests = 15;

        const float RequestTimeout = 10f; // seconds

        static int requestsActive = 0;
        static LoadTask translateTask;
        static int totalRequestsQueued;
        static int requestsCompleted;

        // used for text conversion.
        // this is a coroutine to allow user to cancel and generally not infinite loop.
        //      it takes a callback so that it can wait for the translation to be done.
        public static IEnumerator MakeRequest(string s, GoogleTranslation.fnOnTranslated Callback)
        {
            // If the scenario needs no translation, nothing is queued and the callback is never
            // called.
            if (Globals.scenario.requiresTranslation)
            {
                totalRequestsQueued++;

                // create progress bar item if none exists on the first request
                if (translateTask == null) translateTask = ProgressBarHUD.AddTask("Translate", s, true);

                // Waits frame by frame until fewer than 15 requests are in flight.
                while (requestsActive >= MaxConcurrentRequests)
                {
                    yield return null; // this means that the amount of requests doesn't exceed the $ they set on google.io
                }

                // we can talk to google now.
                requestsActive++;
                GoogleTranslation.Translate(s, Globals.scenario.scenarioManifestItem.originalLanguage, Globals.scenario.scenarioManifestItem.language, Callback);
            }
        }

        // when a callback fires, decrement remaining requests
        public static void RequestCompleted()
        {
            requestsActive--;
            requestsCompleted++;

            if (translateTask != null)
            {
                translateTask.SetProgress(((float)requestsCompleted) / ((float)totalRequestsQueued));
                if (requestsCompleted >= totalRequestsQueued)
                {
                    Reset();
                }
            }
        }

        /// <summary>
        /// Reset runs only when a batch completes. It also marks the scenario local, makes the
        /// target language the new original language, and saves.
        /// </summary>
        static void Reset()
        {
            totalRequestsQueued = 0;
            requestsCompleted = 0;
            requestsActive = 0;
            if (translateTask != null) ProgressBarHUD.CompleteTask(translateTask);
            translateTask = null;


            // it seems odd to put this here, but all calls to this queue are from scenario.MakeLocal
            Globals.scenario.MakeLocal();
            Globals.scenario.scenarioManifestItem.originalLanguage = Globals.scenario.scenarioManifestItem.language;
            Globals.scenario.Save();
        }

    }

}
