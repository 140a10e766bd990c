/*
 * Serializable record of an action name, its value and the time it was logged as a UTC string.
 */
using System;

namespace EvleNor
{
    [System.Serializable]
    public class LoggedAction
    {
        public string action;
        public string value;
        public string timeLogged;

        /// <summary>
        /// Parameterless constructor for serializers; it leaves all three fields null.
        /// </summary>
        public LoggedAction(){ }

        public LoggedAction(string action, string value)
        {
            this.action = action;
            this.value = value;
            // "hh" is a 12-hour clock with the tt designator, so 14:05:09 UTC is written as
            // 02:05:09 PM.
            this.timeLogged = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd hh:mm:ss tt UTC");
        }
    }
}
