/*
 * Base for saved settings: subclasses supply ResetToDefaults, and a dirty flag kept out of
 * serialization raises onDirty or onClean on every assignment, even when the value is unchanged.
 */
using System;
using UnityEngine;

namespace Galnefen
{
    [Serializable]
    public abstract class SettingsState : SerializableState
    {
        [NonSerialized] public Action onClean;
        [NonSerialized] public Action onDirty;

        public abstract void ResetToDefaults();

        [NonSerialized]
        bool _isDirty;
        public bool isDirty
        {
            get => _isDirty;
            set
            {
                _isDirty = value;
                if (isDirty)
                {
                    onDirty?.Invoke();
                }
                else
                {
                    onClean?.Invoke();
                }
            }
        }
    }
}
