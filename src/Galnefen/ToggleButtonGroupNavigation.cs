/*
 * Holds one neighbouring ToggleButtonGroup per direction and is serializable, so Unity saves these
 * references with their owner.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Galnefen.AssetManagement;

namespace Galnefen
{
    [Serializable]
    public class ToggleButtonGroupNavigation
    {
        public ToggleButtonGroup selectOnUp;
        public ToggleButtonGroup selectOnDown;
        public ToggleButtonGroup selectOnLeft;
        public ToggleButtonGroup selectOnRight;
    }
}
