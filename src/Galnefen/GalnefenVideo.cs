/*
 * Plays a clip chosen to fit the camera's shape and size, and reports when playback ends, whether
 * the clip reached its end or the skip view fired. Both paths run EndPlayback, which stops or
 * pauses the player, disables the skip view, sets isComplete and raises onComplete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Galnefen.Attributes;

namespace Galnefen
{
    [RequireComponent(typeof(VideoPlayer))]
    public class GalnefenVideo : MonoBehaviour
    {
        public Camera camera;
        [Cached]
        public VideoPlayer videoPlayer;
        [Cached]
        public SequenceSkipView skipView;
        public List<GalnefenVideoData> videos;
        public bool playOnEnable;
        public bool clearOnComplete;
        public bool isComplete { get; private set; }
        public event Action onComplete;

        void OnEnable()
        {
            videoPlayer.loopPointReached += OnVideoComplete;
            if (skipView != null) skipView.onSkip += OnSkip;
            if (playOnEnable)
            {
                Play();
            }
        }

        void OnDisable()
        {
            if (skipView != null) skipView.onSkip -= OnSkip;
            videoPlayer.loopPointReached -= OnVideoComplete;
        }

        /// <summary>
        /// isComplete stays true from the previous run until Play is called again.
        /// </summary>
        public void Play()
        {
            videoPlayer.clip = GetVideoClip();
            videoPlayer.Play();
            isComplete = false;
            if (skipView != null) skipView.enabled = true;
        }

        private void OnVideoComplete(VideoPlayer vp)
        {
            EndPlayback();
        }

        private void OnSkip()
        {
            EndPlayback();
        }

        private void EndPlayback()
        {
            // Stop ends playback and resets its time, while Pause keeps the current frame so the
            // last image stays visible.
            if (clearOnComplete)
            {
                videoPlayer.Stop();
            }
            else
            {
                videoPlayer.Pause();
            }
            if (skipView != null) skipView.enabled = false;
            isComplete = true;
            if (onComplete != null) onComplete();
        }

        /// <summary>
        /// Measures the screen along its long side. In portrait, size becomes the pixel height and
        /// aspect is inverted so it is at least 1. The first list entry whose aspectRatio and
        /// resolutionSizeMin are both strictly exceeded wins, so entries should run from most to
        /// least demanding. For a 1080 × 1920 camera, size is 1920 and aspect is 1 / 0.5625 ≈ 1.78,
        /// so an entry with 1.7 and 1000 matches and its portrait clip is returned. A missing clip
        /// is logged and then returned as null.
        /// </summary>
        VideoClip GetVideoClip()
        {
            float aspect = camera.aspect;
            int size = camera.pixelWidth;

            bool landscape = camera.pixelWidth >= camera.pixelHeight;

            if (!landscape)
            {
                size = camera.pixelHeight;
                aspect = 1 / camera.aspect;
            }

            foreach (var video in videos)
            {
                if (aspect > video.aspectRatio && size > video.resolutionSizeMin)
                {
                    if (landscape)
                    {
                        if (video.landscapeClip == null)
                        {
                            Debug.LogError(string.Format("Missing landscape video in {0}", video), this);
                        }
                        return video.landscapeClip;
                    }
                    else
                    {
                        if (video.portraitClip == null)
                        {
                            Debug.LogError(string.Format("Missing portrait video in {0}", video), this);
                        }
                        return video.portraitClip;
                    }
                }
            }

            Debug.LogError(string.Format("GalnefenVideo: Could not find appropriate size/aspect ratio match! Aspect: {0} / Size: {1}", aspect, size));
            return null;
        }

        /// <summary>
        /// Runs the same selection again, so the length is that of the clip Play would choose for
        /// the camera right now, or 0 when no clip fits.
        /// </summary>
        public float GetVideoLength()
        {
            var clip = GetVideoClip();
            var length = clip != null ? clip.length : 0;
            return (float)length;
        }
    }
}
