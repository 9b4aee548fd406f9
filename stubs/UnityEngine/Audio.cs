// Stand-in for Unity's AudioClip, AudioSource and audio enums (UnityEngine): sample data held in memory; a source's play head advances with Time.time (nothing is heard).
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        OGGVORBIS = 14,
        WAV = 20
    }

    public enum AudioDataLoadState
    {
        Loaded = 2
    }

    public sealed class AudioClip : Object
    {
        float[] _data = new float[0];

        AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length
        {
            get { return frequency == 0 ? 0f : (float)samples / frequency; }
        }

        /// <summary>
        /// Always Loaded here; Unity can report Unloaded or Loading for a clip whose data is not in
        /// memory yet.
        /// </summary>
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        /// <summary>A clip of lengthSamples frames of channels interleaved samples at frequency Hz, silent until SetData.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0)
            {
                throw new ArgumentException("AudioClip.Create: invalid length, channels or frequency");
            }
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[(long)lengthSamples * channels]
            };
        }

        /// <summary>Copies interleaved samples starting at frame offsetSamples into data (as many as fit).</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > _data.Length)
            {
                return false;
            }
            // Stops at the clip's end; Unity's GetData wraps around and reads the rest from the
            // start of the clip.
            Array.Copy(_data, start, data, 0, Math.Min(data.Length, _data.Length - start));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > _data.Length)
            {
                return false;
            }
            Array.Copy(data, 0, _data, start, Math.Min(data.Length, _data.Length - start));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float _offset;
        float _startedAt;
        bool _playing;

        public AudioClip clip { get; set; }

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        /// <summary>The play head in seconds.</summary>
        public float time
        {
            get
            {
                float t = _playing ? _offset + (Time.time - _startedAt) * pitch : _offset;
                float len = clip is null ? 0f : clip.length;
                if (loop && len > 0f)
                {
                    return t % len;
                }
                return Math.Min(t, len);
            }
            set
            {
                _offset = value;
                _startedAt = Time.time;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!_playing || clip is null)
                {
                    return false;
                }
                if (!loop && _offset + (Time.time - _startedAt) * pitch >= clip.length)
                {
                    _playing = false;
                    _offset = 0f;
                    return false;
                }
                return true;
            }
        }

        public void Play()
        {
            if (clip is null)
            {
                return;
            }
            if (!_playing && _offset >= clip.length)
            {
                _offset = 0f;
            }
            _startedAt = Time.time;
            // No sound is produced here; only the play-head clock starts, while Unity outputs the
            // clip's audio.
            _playing = true;
        }

        public void Pause()
        {
            if (_playing)
            {
                _offset = time;
                _playing = false;
            }
        }
    }
}
