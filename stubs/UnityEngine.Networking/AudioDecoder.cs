// Stand-in for Unity's audio import behind DownloadHandlerAudioClip (UnityEngine.Networking): WAV by its own PCM reader, OGG through NVorbis.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Decodes only WAV (integer or float PCM) and OGG Vorbis, chosen from the file's first bytes
    /// rather than a requested audio type, and makes one fully loaded clip; Unity's audio import
    /// also takes other formats, such as AIFF.
    /// </summary>
    internal static class AudioDecoder
    {
        /// <summary>Decodes a whole WAV or OGG Vorbis file (told apart by their first bytes) into an AudioClip of interleaved float samples.</summary>
        public static AudioClip Decode(byte[] data)
        {
            float[] samples;
            int channels;
            int frequency;
            bool isOgg = data.Length >= 4 && Encoding.ASCII.GetString(data, 0, 4) == "OggS";
            if (isOgg)
            {
                samples = ReadOgg(data, out channels, out frequency);
            }
            else
            {
                samples = ReadWav(data, out channels, out frequency);
            }
            int frames = samples.Length / channels;
            Array.Resize(ref samples, frames * channels);
            AudioClip clip = AudioClip.Create("", frames, channels, frequency, false);
            clip.SetData(samples, 0);
            return clip;
        }

        private static float[] ReadOgg(byte[] data, out int channels, out int frequency)
        {
            using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(new MemoryStream(data), true))
            {
                channels = reader.Channels;
                frequency = reader.SampleRate;
                List<float> all = new List<float>();
                float[] buffer = new float[4096 * channels];
                int read;
                while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        all.Add(buffer[i]);
                    }
                }
                return all.ToArray();
            }
        }

        /// <summary>RIFF/WAVE with integer PCM (8/16/24/32-bit) or IEEE float (32/64-bit) samples.</summary>
        private static float[] ReadWav(byte[] data, out int channels, out int frequency)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
            {
                throw new InvalidDataException("Not a RIFF/WAVE file.");
            }
            int format = 0;
            int bits = 0;
            channels = 0;
            frequency = 0;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                long size = BitConverter.ToUInt32(data, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && body + 16 <= data.Length)
                {
                    format = BitConverter.ToUInt16(data, body);
                    channels = BitConverter.ToUInt16(data, body + 2);
                    frequency = BitConverter.ToInt32(data, body + 4);
                    bits = BitConverter.ToUInt16(data, body + 14);
                    if (format == 0xFFFE && size >= 26 && body + 26 <= data.Length)
                    {
                        // WAVE_FORMAT_EXTENSIBLE: the real format code opens the sub-format GUID.
                        format = BitConverter.ToUInt16(data, body + 24);
                    }
                }
                else if (id == "data")
                {
                    if (channels <= 0 || frequency <= 0 || bits <= 0)
                    {
                        throw new InvalidDataException("WAV data chunk before a valid fmt chunk.");
                    }
                    int length = (int)Math.Min(size, data.Length - body);
                    return ConvertSamples(data, body, length, format, bits);
                }
                pos = (int)Math.Min(data.Length, body + size + (size & 1));
            }
            throw new InvalidDataException("WAV file has no data chunk.");
        }

        private static float[] ConvertSamples(byte[] data, int start, int length, int format, int bits)
        {
            int bytes = bits / 8;
            float[] samples = new float[length / bytes];
            for (int i = 0; i < samples.Length; i++)
            {
                int p = start + i * bytes;
                if (format == 3 && bits == 32)
                {
                    samples[i] = BitConverter.ToSingle(data, p);
                }
                else if (format == 3 && bits == 64)
                {
                    samples[i] = (float)BitConverter.ToDouble(data, p);
                }
                else if (format != 1)
                {
                    throw new InvalidDataException("Unsupported WAV format " + format + ".");
                }
                else if (bits == 8)
                {
                    samples[i] = (data[p] - 128) / 128f;
                }
                else if (bits == 16)
                {
                    samples[i] = BitConverter.ToInt16(data, p) / 32768f;
                }
                else if (bits == 24)
                {
                    int v = data[p] | (data[p + 1] << 8) | ((sbyte)data[p + 2] << 16);
                    samples[i] = v / 8388608f;
                }
                else if (bits == 32)
                {
                    samples[i] = BitConverter.ToInt32(data, p) / 2147483648f;
                }
                else
                {
                    throw new InvalidDataException("Unsupported WAV sample size " + bits + " bits.");
                }
            }
            return samples;
        }
    }
}
