// Stand-in for the Unity engine API (AudioSource, AudioClip), written from the game's calls.
// Nothing is heard: the clip and settings are kept. Placeholder clips have no length, so a source
// that does not loop stops playing once the frame of its Play has passed; a looping one plays until Stop.
namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip()
        {
        }
    }

    public sealed class AudioSource : AudioBehaviour
    {
        private AudioClip _clip;
        private bool _ignoreListenerVolume;
        private bool _loop;
        private bool _playOnAwake = true;
        private float _pitch = 1f;
        private float _volume = 1f;
        private bool _isPlaying;
        private float _playTime;

        public AudioClip clip { get { return _clip; } set { _clip = value; } }

        public bool ignoreListenerVolume { get { return _ignoreListenerVolume; } set { _ignoreListenerVolume = value; } }

        public bool loop { get { return _loop; } set { _loop = value; } }

        public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }

        public float pitch { get { return _pitch; } set { _pitch = value; } }

        /// <summary>Kept within 0..1.</summary>
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }

        public bool isPlaying { get { return _isPlaying && (_loop || Time.time <= _playTime); } }

        public void Play()
        {
            _isPlaying = true;
            _playTime = Time.time;
        }

        public void Stop()
        {
            _isPlaying = false;
        }
    }
}
