/*
 * Stores, in an asset, pairs of control names and sprite names for one controller type, and looks
 * up the sprite name for a given control.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Galnefen
{
    [System.Serializable]
    public class ControlGlyphPair
    {
        public string controlName;
        public string spriteName;
    }

    /// <summary>
    /// Maps InputSystem control paths to sprite names for displaying input glyphs.
    /// There should be exactly one map for each input device type (e.g. PS5, Xbox).
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(fileName = "ControllerGlyphMap", menuName = "Galnefen/Controller Glyph Map", order = 0)]
    public class ControllerGlyphMap : ScriptableObject
    {
        public string controllerId;
        public List<ControlGlyphPair> glyphs;

        public string GetSpriteName(string controlName, bool softFail = true)
        {
            // SingleOrDefault throws if more than one pair has the same controlName, so names must
            // be unique within a map.
            var glyphPair = glyphs.SingleOrDefault(g => g.controlName == controlName);
            if (glyphPair != null)
            {
                return glyphPair.spriteName;
            }
            
            // With softFail, a missing control logs a warning and gets the fallback sprite name
            // "UnknownButton"; without it, null is returned and nothing is logged.
            if (softFail)
            {
                Debug.LogWarning("Cannot find glyph for " + controlName + " on ControlGlyphMap " + name, this);
                return "UnknownButton";
            }
            
            return null;
        }
    }
}
