/*
 * Task-based waits that throw AsyncHaltedException once play mode has ended or an optional context
 * component is disabled, so an async chain stops at its next wait. Callers catch exceptions and
 * pass them to HandleException, which drops that exception and logs any other.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
    public class AsyncUtils
    {
        /// <summary>
        /// Only use in MonoBehavior.OnEnable, and other such methods where
        /// the fake async might start before the actual context has finished
        /// initializing. Will halt once the context is no longer enabled.
        /// </summary>
        public static async Task WaitForSeconds(float seconds, MonoBehaviour context = null)
        {
            // Task.Delay counts real time and is unaffected by Time.timeScale.
            await Task.Delay(TimeSpan.FromSeconds(seconds));

            if (!Application.isPlaying)
            {
                throw new AsyncHaltedException();
            }

            if (context != null && !context.isActiveAndEnabled)
            {
                throw new AsyncHaltedException();
            }
        }

        public static async Task WaitUntil(Func<bool> condition, MonoBehaviour context = null)
        {
            // The condition is checked before each wait, so one that is already true returns at
            // once. Each wait goes through WaitOneFrame without a context, so only leaving play
            // mode ends it early.
            while (!condition.Invoke())
            {
                await WaitOneFrame(null);
            }
        }

        /// <summary>
        /// Only use in MonoBehavior.OnEnable, and other such methods where
        /// the fake async might start before the actual context has finished
        /// initializing. Will halt once the context is no longer enabled.
        /// </summary>
        public static async Task WaitOneFrame(MonoBehaviour context = null)
        {
            await Task.Yield();

            if (!Application.isPlaying)
            {
                throw new AsyncHaltedException();
            }

            if(context != null && !context.isActiveAndEnabled)
            {
                throw new AsyncHaltedException();
            }
        }

        public static void HandleException(Exception e)
        {
            if(e is AsyncHaltedException)
            {
                return;
            }
            else
            {
                Debug.LogError(e);
            }
        }
    }

    public class AsyncHaltedException : Exception
    {

    }
}
