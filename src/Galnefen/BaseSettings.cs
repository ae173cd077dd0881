/*
 * Groups the graphics and audio settings into one serializable object. Its reset passes on to each
 * part in turn, so both return to their defaults together.
 */
using Unity.Properties;
using UnityEngine.Scripting;

namespace Galnefen
{
    [System.Serializable]
    [GeneratePropertyBag]
    public class BaseSettings : SettingsState
    {
        [Preserve]
        public BaseGraphicsSettings graphics = new BaseGraphicsSettings();
        [Preserve]
        public BaseAudioSettings audio = new BaseAudioSettings();
        
        public override void ResetToDefaults()
        {
            graphics.ResetToDefaults();
            audio.ResetToDefaults();
        }
    }
}
