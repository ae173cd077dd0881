/*
 * Describes one video choice: a landscape clip, a portrait clip, and the aspect ratio and minimum
 * size that a screen must strictly exceed for GalnefenVideo to pick it.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace Galnefen
{
    [Serializable]
    public class GalnefenVideoData
    {
        public VideoClip landscapeClip;
        [Tooltip("This is not required for games that are landscape-only")]
        public VideoClip portraitClip;
        public float aspectRatio;
        [Tooltip("For landscape videos this is WIDTH. For portrait videos this is HEIGHT.")]
        public int resolutionSizeMin;

        public override string ToString()
        {
            return string.Format("GalnefenVideoData( Aspect: {0} / Size: {1} )", aspectRatio, resolutionSizeMin);
        }
    }
}
