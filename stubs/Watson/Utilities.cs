// Stand-in for the IBM Watson DeveloperCloud Unity SDK's Utilities, Connection and Logging parts (a cloud service no
// package replaces): credentials, a token service that accepts any non-empty login, WAV encoding, logging.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace IBM.Watson.DeveloperCloud.Utilities
{
    public class Credentials
    {
        /// <summary>
        /// The user name and password are dropped and only the URL is kept, unlike the SDK's
        /// Credentials, which holds all three.
        /// </summary>
        public Credentials(string userName, string password, string url = null)
        {
            Url = url;
        }

        public string Url { get; set; }
        public string AuthenticationToken { get; set; }
    }

    public class AuthenticationToken
    {
        public AuthenticationToken(string token)
        {
            Token = token;
            Created = DateTime.Now;
        }

        public string Token { get; private set; }
        public DateTime Created { get; private set; }

        // Minutes left of the token's one-hour life.
        public double TimeUntilExpiration => (Created.AddHours(1) - DateTime.Now).TotalMinutes;
    }

    public static class Utility
    {
        public delegate void GetTokenCallback(AuthenticationToken authenticationToken, string customData);

        // Answers on the main thread: a fresh token for an accepted login, null otherwise.
        public static bool GetToken(GetTokenCallback callback, string url, string username, string password, string customData = "")
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            // No request is made to url; any non-empty pair is accepted, unlike the SDK, which
            // asks the token service.
            var accepted = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
            var token = accepted ? new AuthenticationToken(Guid.NewGuid().ToString("N")) : null;
            UnityStandIn.Engine.PostToMainThread(() => callback(token, customData));
            return true;
        }
    }

    public static class WaveFile
    {
        // 16-bit PCM WAV bytes of the clip's samples.
        public static byte[] CreateWAV(AudioClip clip, int bps = 16)
        {
            var channels = clip.channels;
            var samples = new float[clip.samples * channels];
            clip.GetData(samples, 0);
            var dataSize = samples.Length * 2;
            using (var stream = new MemoryStream(44 + dataSize))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(clip.frequency);
                writer.Write(clip.frequency * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                foreach (var sample in samples)
                {
                    writer.Write((short)(Math.Clamp(sample, -1f, 1f) * short.MaxValue));
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}

namespace IBM.Watson.DeveloperCloud.Connection
{
    using IBM.Watson.DeveloperCloud.Utilities;

    public class RESTConnector
    {
        public static RESTConnector GetConnector(Credentials credentials, string function)
        {
            if (credentials == null || string.IsNullOrEmpty(credentials.Url))
            {
                return null;
            }
            return new RESTConnector();
        }
    }
}

namespace IBM.Watson.DeveloperCloud.Logging
{
    public static class Log
    {
        public static void Debug(string subSystem, string messageFmt, params object[] args)
        {
            var message = args == null || args.Length == 0 ? messageFmt : string.Format(messageFmt, args);
            UnityEngine.Debug.Log("[" + subSystem + "] " + message);
        }
    }
}
