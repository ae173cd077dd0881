/*
 * Stand-in for the Unity engine's video player (not the engine itself): there is no decoder. A
 * clip is only its length; the player counts the game's frames while it plays and raises
 * loopPointReached once the clip's length has passed.
 */
using System;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        VideoClip assignedClip;
        /// <summary>A newly assigned clip starts at its beginning.</summary>
        public VideoClip clip { get { return assignedClip; } set { assignedClip = value; time = 0; } }
        public double time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; time = 0; }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < clip.length) return;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
