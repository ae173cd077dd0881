/*
 * Serializable containers for user settings: BaseSettings groups a graphics part and an audio
 * part, and each of the three classes carries onClean and onDirty callbacks.
 */
using UnityEngine;

namespace Galnefen
{
    public enum DisplayMode { Windowed, FullscreenWindowed, ExclusiveFullscreen }

    [System.Serializable]
    public class BaseSettings
    {
        public BaseGraphicsSettings graphics;
        public BaseAudioSettings audio;

        /// <summary>
        /// These System.Action fields are not serialized by Unity and exist only at runtime.
        /// </summary>
        public System.Action onClean;
        public System.Action onDirty;
    }

    [System.Serializable]
    public class BaseGraphicsSettings
    {
        public float uiScale;
        public DisplayMode displayMode;
        
        [Tooltip("These only get used if the DisplayMode is windowed.")]
        public int resolutionX;
        public int resolutionY;

        public System.Action onClean;
        public System.Action onDirty;
    }

    [System.Serializable]
    public class BaseAudioSettings
    {
        public float masterLevel;
        public float sfxLevel;
        public float musicLevel;
        
        public System.Action onClean;
        public System.Action onDirty;
    }
}
