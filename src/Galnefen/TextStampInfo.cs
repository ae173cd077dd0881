/*
 * Serializable settings for one popup's look and motion, read by TextStamp.Spawn and its Float
 * coroutine.
 */
using System;
using TMPro;
using UnityEngine;

namespace Galnefen
{
    [Serializable]
    public class TextStampInfo
    {
        [Header("Style")]
        public TMP_FontAsset font;
        public Material fontMaterial;
        /// <summary>
        /// Spawn converts this name to an ID with SortingLayer.NameToID.
        /// </summary>
        [SortingLayer]
        public string sortingLayer;
        /// <summary>
        /// Unscaled time keeps popups animating while Time.timeScale is 0.
        /// </summary>
        public bool useUnscaledTime;
        public float fontSize = 36;
        public bool orthographicMode = true;
        public int sortOrder = 1000;

        [Header("Animation")]
        public float lifetime = 1.25f;
        public float moveDist = 100f;
        /// <summary>
        /// With the defaults, movement and scale rise from 0 to 1 over the first quarter of the
        /// lifetime and then hold. Alpha holds at 1 for that quarter and then fades to 0.
        /// </summary>
        public AnimationCurve moveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(.25f, 1), new Keyframe(1f, 1));
        public AnimationCurve scaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(.25f, 1), new Keyframe(1f, 1));
        public AnimationCurve alphaCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(.25f, 1), new Keyframe(1, 0));
    }
}
