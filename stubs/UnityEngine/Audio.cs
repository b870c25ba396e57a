// Stand-in for UnityEngine.AudioSource and AudioClip (Unity engine): play state follows unscaled time; no sound is made.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] float started = -1f, pausedAt = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying => started >= 0f && pausedAt < 0f && clip != null
            && (loop || (Time.realtimeSinceStartup - started) * Math.Abs(pitch) < clip.length);

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            started = Time.realtimeSinceStartup;
            pausedAt = -1f;
        }
        public void Stop() => started = pausedAt = -1f;
        public void Pause() { if (isPlaying) pausedAt = Time.realtimeSinceStartup; }
        public void UnPause()
        {
            if (pausedAt < 0f) return;
            started += Time.realtimeSinceStartup - pausedAt;
            pausedAt = -1f;
        }
        /// <summary>
        /// An empty body: isPlaying stays as it was and nothing is scheduled, unlike Unity, which
        /// plays the clip once over whatever the source is already playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }

        // A temporary object plays the clip and is destroyed when it ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Destroy(go, clip.length * Math.Max(Time.timeScale, 0.01f));
        }
    }
}
