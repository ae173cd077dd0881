/*
 * Base for components that display a Resource: subclasses must implement setting and clearing,
 * while Flash does nothing and DisplayUnknown only logs a warning unless overridden.
 */
using UnityEngine;

namespace Galnefen.GameDesign.Resources
{
    public abstract class ResourceView : MonoBehaviour
    {
        public abstract void SetResource(Resource resource);
        public abstract void ClearResource();
        public virtual void Flash() {}

        public virtual void DisplayUnknown()
        {
            Debug.LogWarning($"DisplayUnknown() is unimplemented.");
        }
    }
}
