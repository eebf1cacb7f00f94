// Stand-in for Unity's audio (AudioSource, UnityEngine.Audio.AudioMixer): nothing sounds; what was played and the
// mixer values set are recorded for the host and tests.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        /// <summary>Every Play and PlayOneShot, in order: the source and the clip. Cleared on Engine.Reset.</summary>
        public static readonly List<(AudioSource source, AudioClip clip)> Played = new List<(AudioSource, AudioClip)>();
        static AudioSource() { Engine.Resetting += Played.Clear; }

        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; Played.Add((this, clip)); }
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => Played.Add((this, clip));
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
