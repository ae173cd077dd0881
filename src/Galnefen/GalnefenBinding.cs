/*
 * Gives platform features such as affiliate links, reviews, screen recording, the status bar,
 * share sheets, camera permission and locale data a static entry point; here every void call only
 * logs a warning and the others return fixed answers.
 */
using UnityEngine;

namespace Galnefen
{
    public class GalnefenBinding
    {
        public static void OpenAffiliate(string url)
        {
            Debug.LogWarning("OpenAffiliate is not implemented on this platform.");
        }

        /// <summary>
        /// Always false here, so callers act as if no music is playing.
        /// </summary>
        public static bool IsMusicPlaying()
        {
            return false;
        }

        public static void LeaveReview()
        {
            Debug.LogWarning("LeaveReview is not implemented on this platform.");
        }

        public static void StartRecording()
        {
            Debug.LogWarning("StartRecording is not implemented on this platform.");
        }

        public static void StopRecording(Rect buttonRect)
        {
            Debug.LogWarning("StopRecording is not implemented on this platform.");
        }

        public static void SetStatusBar(int state)
        {
            Debug.LogWarning("SetStatusBar is not implemented on this platform.");
        }

        public static void ShowShareSheet(string text, string imagePath, float x, float y)
        {
            Debug.LogWarning("ShowShareSheet is not implemented on this platform.");
        }

        /// <summary>
        /// Always true here, so code gated on camera access goes ahead.
        /// </summary>
        public static bool HasCameraPermission()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty string, never null.
        /// </summary>
        public static string GetCurrentLocaleData()
        {
            return string.Empty;
        }
    }
}
