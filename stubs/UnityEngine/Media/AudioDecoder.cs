// Plumbing for the Unity stand-in's WWW.GetAudioClip: decodes Ogg Vorbis (through NVorbis) and RIFF WAV
// (PCM 8/16/24/32-bit, IEEE float 32/64, WAVE_FORMAT_EXTENSIBLE) into an AudioClip with real samples.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    internal static class AudioDecoder
    {
        internal static AudioType Detect(byte[] data, string url)
        {
            if (data != null && data.Length >= 12)
            {
                if (data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' && data[8] == 'W' && data[9] == 'A' && data[10] == 'V' && data[11] == 'E')
                {
                    return AudioType.WAV;
                }
                if (data[0] == 'O' && data[1] == 'g' && data[2] == 'g' && data[3] == 'S')
                {
                    return AudioType.OGGVORBIS;
                }
            }
            string path = url ?? "";
            int q = path.IndexOfAny(new[] { '?', '#' });
            string ext = Path.GetExtension(q >= 0 ? path.Substring(0, q) : path).ToLowerInvariant();
            switch (ext)
            {
                case ".wav": return AudioType.WAV;
                case ".ogg": return AudioType.OGGVORBIS;
                case ".mp3": return AudioType.MPEG;
                case ".aif":
                case ".aiff": return AudioType.AIFF;
                default: return AudioType.UNKNOWN;
            }
        }

        internal static AudioClip Decode(byte[] data, AudioType type, string name)
        {
            try
            {
                if (type == AudioType.WAV)
                {
                    return DecodeWav(data, name);
                }
                if (type == AudioType.OGGVORBIS)
                {
                    return DecodeOgg(data, name);
                }
            }
            catch (Exception)
            {
                return AudioClip.Failed(name);
            }
            Debug.LogError("Streaming of '" + type.ToString().ToLowerInvariant() + "' on this platform is not supported");
            return AudioClip.Failed(name);
        }

        private static AudioClip DecodeOgg(byte[] data, string name)
        {
            using (var reader = new NVorbis.VorbisReader(new MemoryStream(data), true))
            {
                int channels = reader.Channels;
                var all = new List<float>((int)Math.Min(int.MaxValue / 2, Math.Max(0L, reader.TotalSamples) * channels));
                var buffer = new float[4096 * channels];
                int read;
                while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        all.Add(buffer[i]);
                    }
                }
                AudioClip clip = AudioClip.Create(name, all.Count / channels, channels, reader.SampleRate, false);
                all.CopyTo(0, clip.m_Data, 0, clip.m_Data.Length);
                return clip;
            }
        }

        private static AudioClip DecodeWav(byte[] data, string name)
        {
            int pos = 12;
            int format = 0;
            int channels = 0;
            int rate = 0;
            int bits = 0;
            while (pos + 8 <= data.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(data, body);
                    channels = BitConverter.ToUInt16(data, body + 2);
                    rate = BitConverter.ToInt32(data, body + 4);
                    bits = BitConverter.ToUInt16(data, body + 14);
                    if (format == 0xFFFE && size >= 26)
                    {
                        format = BitConverter.ToUInt16(data, body + 24);
                    }
                }
                else if (id == "data")
                {
                    if (channels <= 0 || rate <= 0 || bits <= 0)
                    {
                        break;
                    }
                    int bytesPer = bits / 8;
                    int length = Math.Min(size < 0 ? int.MaxValue : size, data.Length - body);
                    int frames = length / (bytesPer * channels);
                    AudioClip clip = AudioClip.Create(name, frames, channels, rate, false);
                    float[] dst = clip.m_Data;
                    for (int i = 0; i < dst.Length; i++)
                    {
                        dst[i] = Sample(data, body + i * bytesPer, bits, format == 3);
                    }
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return AudioClip.Failed(name);
        }

        private static float Sample(byte[] d, int o, int bits, bool isFloat)
        {
            if (isFloat)
            {
                return bits == 64 ? (float)BitConverter.ToDouble(d, o) : BitConverter.ToSingle(d, o);
            }
            switch (bits)
            {
                case 8: return (d[o] - 128) / 128f;
                case 16: return BitConverter.ToInt16(d, o) / 32768f;
                case 24: return ((d[o] << 8 | d[o + 1] << 16 | d[o + 2] << 24) >> 8) / 8388608f;
                case 32: return BitConverter.ToInt32(d, o) / 2147483648f;
                default: return 0f;
            }
        }
    }
}
