// Stand-in for the Unity engine: AudioSource and AudioClip (silent: play state is kept, nothing is heard)
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get { return 0f; } }
    }

    public class AudioSource : Behaviour
    {
        bool mPlaying;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        /// <summary>A looping source plays until stopped; a clip of no length ends at once.</summary>
        public bool isPlaying { get { return mPlaying && loop; } }
        public void Play() { mPlaying = true; }
        public void PlayDelayed(float delay) { mPlaying = true; }
        public void Stop() { mPlaying = false; }
    }
}
