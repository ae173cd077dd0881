/*
 * Base for the project's layout groups. Every enabled group is listed, so SetDirtyGlobal can mark
 * them all for a rebuild at once, as a change of the UI scale needs.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract class VoLayoutGroup : LayoutGroup
    {
        static readonly List<VoLayoutGroup> enabledGroups = new List<VoLayoutGroup>();

        protected virtual void OnEnable()
        {
            enabledGroups.Add(this);
            SetDirty();
        }

        protected virtual void OnDisable()
        {
            enabledGroups.Remove(this);
        }

        /// <summary>
        /// Marks every enabled group for a layout rebuild.
        /// </summary>
        public static void SetDirtyGlobal()
        {
            foreach (VoLayoutGroup group in enabledGroups.ToArray())
            {
                group.SetDirty();
            }
        }
    }
}
