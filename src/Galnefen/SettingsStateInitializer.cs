/*
 * Supplies a new BaseSettings when none is saved; subclasses can override this.
 */
using UnityEngine;

namespace Galnefen
{
    public class SettingsStateInitializer : MonoBehaviour
    {
        public virtual SettingsState CreateFreshSettingsFile()
        {
            return new BaseSettings();
        }
    }
}
