/*
 * Serializable snapshot of one file upload: source path and name, target provider kind, upload
 * path, byte progress, and the access token data used for it. Unknown is the zero default for the
 * provider.
 */
using System;

using FastVSL.OAuth2;

using JetBrains.Annotations;

namespace FastVSL.Models
{
    [Serializable]
    public class FileUploadStatus
	{
        public enum ProviderType
        {
            [UsedImplicitly]
            Unknown = 0,
            Vimeo,
            Wistia
        }

        [CanBeNull]
        public string FullPath;

        [CanBeNull]
        public string Name;

        public ProviderType Provider;

        public ulong TotalBytes;

        public ulong UploadedBytes;

        public string UploadPath;

	    public AccessTokenResponse AccessTokenData;
	}
}
