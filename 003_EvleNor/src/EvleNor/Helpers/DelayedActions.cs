/*
 * Static coroutine helpers that wait a given number of seconds and then call a callback, passing
 * along the stored argument where there is one. They do nothing until a MonoBehaviour starts them
 * with StartCoroutine, and the argument is captured when the coroutine is created, not when the
 * callback fires.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EvleNor.Helpers
{
    public class DelayedActions : MonoBehaviour
    {

        public static IEnumerator Bool(float delay, Action<bool> func, bool flag)
        {
            yield return new WaitForSeconds(delay);
            func(flag);
        }

        public static IEnumerator String(float delay, Action<string> func, string s)
        {
            yield return new WaitForSeconds(delay);
            func(s);
        }

        public static IEnumerator Int(float delay, Action<int> func, int s)
        {
            yield return new WaitForSeconds(delay);
            func(s);
        }

        public static IEnumerator Float(float delay, Action<float> func, float s)
        {
            yield return new WaitForSeconds(delay);
            func(s);
        }

        public static IEnumerator Void(float delay, Action func)
        {
            yield return new WaitForSeconds(delay);
            func();
        }

        /// <summary>
        /// The string returned by func is discarded.
        /// </summary>
        public static IEnumerator VoidF(float delay, Func<string> func)
        {
            yield return new WaitForSeconds(delay);
            func();
        }

        public static IEnumerator Menu(float delay, Action<Menu> func, Menu m)
        {
            yield return new WaitForSeconds(delay);
            func(m);
        }

    }






}
