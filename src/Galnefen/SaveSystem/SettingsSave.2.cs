/*
 * Pairs a settings state with its save metadata as one save object.
 */
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Galnefen.SaveSystem
{
    public class SettingsSave
    {
        public SettingsState state;
        public VoSaveMetadata metadata;
    }
}
