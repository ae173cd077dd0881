/*
 * Video job: GalnefenVideo picks the clip for the camera's shape, ends when the clip ends, and
 * ends early when the player holds confirm on its skip view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Video;
using Xunit;

namespace Galnefen.Tests
{
    public class VideoTests : HostTest
    {
        [Fact]
        public void VideoEndsWithItsClipOrWhenTheSkipIsHeld()
        {
            BootToMainMenu();
            // Built as a scene holds it, with the fields the inspector fills.
            GameObject root = new GameObject("Intro");
            root.SetActive(false);
            GalnefenVideo video = root.AddComponent<GalnefenVideo>();
            video.camera = root.AddComponent<Camera>();
            video.videoPlayer = root.GetComponent<VideoPlayer>();
            VideoClip wide = new VideoClip { length = 2 };
            video.videos = new List<GalnefenVideoData>
            {
                new GalnefenVideoData { aspectRatio = 3f, resolutionSizeMin = 0, landscapeClip = new VideoClip { length = 9 } },
                new GalnefenVideoData { aspectRatio = 1f, resolutionSizeMin = 100, landscapeClip = wide },
            };
            GameObject skip = new GameObject("Skip");
            skip.transform.SetParent(root.transform);
            video.skipView = skip.AddComponent<SequenceSkipView>();
            video.skipView.canvasGroup = skip.AddComponent<CanvasGroup>();
            video.skipView.holdInteraction = skip.AddComponent<HoldInteraction>();
            video.skipView.holdInteraction.holdAction = "Confirm";
            video.skipView.holdInteraction.animator = skip.AddComponent<Animator>();
            int completions = 0;
            video.onComplete += () => completions++;
            root.SetActive(true);

            video.Play();
            Assert.Same(wide, video.videoPlayer.clip);
            Assert.True(RunUntil(() => video.isComplete));
            Assert.Equal(1, completions);
            Assert.False(video.skipView.enabled);
            Assert.True(Time.time >= 2f);

            wide.length = 60;
            video.Play();
            float start = Time.time;
            Assert.False(video.isComplete);
            InputSystem.Press(keyboard["enter"]);
            Assert.True(RunUntil(() => video.isComplete));
            InputSystem.Release(keyboard["enter"]);
            Assert.True(Time.time - start < 5f);
            Assert.Equal(2, completions);
            Assert.False(video.videoPlayer.isPlaying);

            // With no entry fitting the camera there is no clip, and so no length.
            video.videos.RemoveAt(1);
            Assert.Equal(0f, video.GetVideoLength());
        }

    }
}
