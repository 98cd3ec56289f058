/*
 * File host response parsed by JsonUtility; only link is used.
 */
using System;

namespace FastVSL.Vidello.VidelloError
{
	[Serializable]
	public class UploadVideoResult
	{
		public string expiry;
		public string key;
		public string link;
		public bool success;
	}
}
