/*
 * The display modes that the graphics settings choose between; the settings containers themselves
 * are BaseSettings, BaseGraphicsSettings and BaseAudioSettings.
 */
using UnityEngine;

namespace Galnefen
{
    public enum DisplayMode { Windowed, Borderless, Fullscreen, Unsupported }
}
