/*
 * Holds the master, sound-effect and music volume levels as floats, and resetting puts all three
 * at 1.
 */
using Unity.Properties;
using UnityEngine.Scripting;

namespace Galnefen
{
    [System.Serializable]
    [GeneratePropertyBag]
    public class BaseAudioSettings : SettingsState
    {
        [Preserve]
        public float masterLevel;
        [Preserve]
        public float sfxLevel;
        [Preserve]
        public float musicLevel;

        public override void ResetToDefaults()
        {
            masterLevel = 1;
            sfxLevel = 1;
            musicLevel = 1;
        }
    }
}
