// Stand-in for Unity's AudioClip, AudioSource, Microphone and FFTWindow (engine host; not rebuilt): clips
// hold real interleaved float samples; sources play silently while their time advances with game time;
// the microphone is a device stand-in that records UnityStandIn.MicrophoneHost's signal as game time passes.
using System;
using System.Collections.Generic;

namespace UnityStandIn
{
    public static class MicrophoneHost
    {
        public static string[] Devices = { "Stand-in Microphone" };

        // Sample value at time t (seconds since recording started); null means silence.
        public static Func<double, float> Signal;
    }

    // Game-time clock for the media stand-ins, advanced from the engine's per-frame hook.
    internal static class MediaClock
    {
        private static bool s_Hooked;
        internal static event Action<float> Tick;

        internal static void Ensure()
        {
            if (s_Hooked)
            {
                return;
            }
            s_Hooked = true;
            Engine.FrameStarted += () =>
            {
                if (Tick != null)
                {
                    Tick(UnityEngine.Time.deltaTime);
                }
            };
        }
    }
}

namespace UnityEngine
{
    public enum FFTWindow
    {
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5
    }

    public enum AudioDataLoadState
    {
        Loaded = 2,
        Failed = 3
    }

    public enum AudioType
    {
        UNKNOWN = 0,
        AIFF = 2,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        internal float[] m_Data = new float[0];

        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get; internal set; } = AudioDataLoadState.Loaded;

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
                m_Data = new float[(long)lengthSamples * channels]
            };
        }

        internal static AudioClip Failed(string name)
        {
            return new AudioClip { name = name, channels = 1, frequency = 44100, loadState = AudioDataLoadState.Failed };
        }

        public bool LoadAudioData() { return loadState != AudioDataLoadState.Failed; }
        public bool UnloadAudioData() { return true; }

        // Reads data.Length interleaved values starting at sample offsetSamples, wrapping round the clip.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0)
            {
                return false;
            }
            long start = (long)Math.Max(0, offsetSamples) * channels % m_Data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = m_Data[(start + i) % m_Data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0)
            {
                return false;
            }
            long start = (long)Math.Max(0, offsetSamples) * channels % m_Data.Length;
            int count = Math.Min(data.Length, m_Data.Length);
            for (int i = 0; i < count; i++)
            {
                m_Data[(start + i) % m_Data.Length] = data[i];
            }
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private double m_Time;
        private bool m_Playing;

        public AudioSource()
        {
            UnityStandIn.MediaClock.Ensure();
            UnityStandIn.MediaClock.Tick += Advance;
        }

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    m_Playing = false;
                    m_Time = 0;
                }
                m_Clip = value;
            }
        }

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get { return m_Playing && this != null; } }

        public float time
        {
            get { return (float)m_Time; }
            set { m_Time = m_Clip != null ? Math.Max(0.0, Math.Min(value, m_Clip.length)) : 0.0; }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(m_Time * m_Clip.frequency) : 0; }
        }

        // Plays from the current time (kept by Pause and by setting time; Stop rewinds).
        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }
            if (m_Time >= m_Clip.length)
            {
                m_Time = 0;
            }
            m_Playing = true;
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0;
        }

        private void Advance(float deltaTime)
        {
            if (this == null)
            {
                UnityStandIn.MediaClock.Tick -= Advance;
                return;
            }
            if (!m_Playing || m_Clip == null || !isActiveAndEnabled)
            {
                return;
            }
            m_Time += deltaTime;
            double length = m_Clip.length;
            if (m_Time >= length)
            {
                if (loop && length > 0)
                {
                    m_Time %= length;
                }
                else
                {
                    Stop();
                }
            }
        }

        // The samples.Length clip samples of one channel that end at the current time, scaled by volume.
        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!m_Playing || m_Clip == null || m_Clip.samples == 0)
            {
                return;
            }
            int ch = Math.Max(0, Math.Min(channel, m_Clip.channels - 1));
            int end = timeSamples;
            for (int i = 0; i < samples.Length; i++)
            {
                int s = end - samples.Length + i;
                if (s >= 0 && s < m_Clip.samples)
                {
                    samples[i] = m_Clip.m_Data[(long)s * m_Clip.channels + ch] * volume;
                }
            }
        }

        // Magnitude spectrum of the last 2N output samples (N = samples.Length, a power of two), windowed.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // This stub checks no length, unlike Unity, which requires samples.Length to be a
            // power of two from 64 to 8192.
            int n = samples.Length * 2;
            var block = new float[n];
            GetOutputData(block, channel);
            var re = new double[n];
            var im = new double[n];
            for (int i = 0; i < n; i++)
            {
                re[i] = block[i] * Window(window, i, n);
            }
            Fft(re, im);
            for (int k = 0; k < samples.Length; k++)
            {
                samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / samples.Length);
            }
        }

        private static double Window(FFTWindow window, int i, int n)
        {
            double x = 2.0 * Math.PI * i / (n - 1);
            switch (window)
            {
                case FFTWindow.Triangle: return 1.0 - Math.Abs((i - (n - 1) / 2.0) / ((n - 1) / 2.0));
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default: return 1.0;
            }
        }

        // In-place iterative radix-2 FFT; the length must be a power of two.
        private static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2.0 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(angle * k);
                        double wi = Math.Sin(angle * k);
                        int a = i + k;
                        int b = a + len / 2;
                        double tr = re[b] * wr - im[b] * wi;
                        double ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                    }
                }
            }
        }
    }

    // A device stand-in: Start returns a clip that fills with MicrophoneHost.Signal as game time passes.
    // The device delivers its first 10 ms block at once, so GetPosition is above 0 right after Start.
    public static class Microphone
    {
        private sealed class Recording
        {
            public AudioClip Clip;
            public bool Loop;
            public double Elapsed;
            public long Written;
            public bool Done;
        }

        private static readonly Dictionary<string, Recording> s_Recordings = new Dictionary<string, Recording>();
        private static bool s_Hooked;

        public static string[] devices
        {
            get { return UnityStandIn.MicrophoneHost.Devices != null ? (string[])UnityStandIn.MicrophoneHost.Devices.Clone() : new string[0]; }
        }

        private static string Resolve(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                string[] all = devices;
                return all.Length > 0 ? all[0] : null;
            }
            return Array.IndexOf(devices, deviceName) >= 0 ? deviceName : null;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string device = Resolve(deviceName);
            if (device == null || lengthSec <= 0 || frequency <= 0)
            {
                Debug.LogError("Starting microphone failed: unknown device '" + deviceName + "'");
                return null;
            }
            if (!s_Hooked)
            {
                s_Hooked = true;
                UnityStandIn.MediaClock.Ensure();
                UnityStandIn.MediaClock.Tick += Advance;
            }
            var rec = new Recording
            {
                Clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false),
                Loop = loop,
                Elapsed = 0.01
            };
            s_Recordings[device] = rec;
            Fill(rec);
            return rec.Clip;
        }

        public static void End(string deviceName)
        {
            string device = Resolve(deviceName);
            if (device != null)
            {
                s_Recordings.Remove(device);
            }
        }

        public static bool IsRecording(string deviceName)
        {
            string device = Resolve(deviceName);
            return device != null && s_Recordings.TryGetValue(device, out Recording rec) && !rec.Done;
        }

        public static int GetPosition(string deviceName)
        {
            string device = Resolve(deviceName);
            if (device == null || !s_Recordings.TryGetValue(device, out Recording rec))
            {
                return 0;
            }
            int length = rec.Clip.samples;
            return rec.Done ? 0 : (int)(rec.Written % length);
        }

        private static void Advance(float deltaTime)
        {
            foreach (Recording rec in s_Recordings.Values)
            {
                if (!rec.Done)
                {
                    rec.Elapsed += deltaTime;
                    Fill(rec);
                }
            }
        }

        // Writes the signal for every sample between what was written and the elapsed time.
        private static void Fill(Recording rec)
        {
            AudioClip clip = rec.Clip;
            long target = (long)Math.Floor(rec.Elapsed * clip.frequency + 1e-6);
            if (!rec.Loop && target >= clip.samples)
            {
                target = clip.samples;
            }
            Func<double, float> signal = UnityStandIn.MicrophoneHost.Signal;
            for (long s = rec.Written; s < target; s++)
            {
                clip.m_Data[s % clip.samples] = signal != null ? signal((double)s / clip.frequency) : 0f;
            }
            rec.Written = target;
            if (!rec.Loop && rec.Written >= clip.samples)
            {
                rec.Done = true;
            }
        }
    }
}
