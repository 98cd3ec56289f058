/*
 * Data shapes for YouTube API replies: nested error details, and the video category list with
 * items and snippets. They use public fields so a field-name-based serializer can fill them.
 * YoutubeGroupBrief is a plain id and name pair, and the two UnityEvent<string> subclasses give
 * string events a concrete type.
 */
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.Youtube
{
	[System.Serializable]
	public class YoutubeErrorInfo
	{
		public string domain;
		public string location;
		public string locationType;
		public string message;
		public string reason;
	}

	[System.Serializable]
	public class YoutubeErrorBrief
	{
		public int code;
		public YoutubeErrorInfo[] errors;
		public string message;
	}

	[System.Serializable]
	public class YoutubeErrorContainer
	{
		public YoutubeErrorBrief error;
	}

	[System.Serializable]
	public class YoutubeGroupSnippet
	{
		public bool assignable;
		public string channelId;
		public string title;
	}

	[System.Serializable]
	public class YoutubeGroupItem
	{
		public string etag;
		public string id;
		public string kind;
		public YoutubeGroupSnippet snippet;
	}

	[System.Serializable]
	public class YoutubeGroupResult
	{
		public string etag;
		public YoutubeGroupItem[] items;
		public string kind;
	}

	/// <summary>
	/// Not serializable; the id and name are set only through the constructor.
	/// </summary>
	public class YoutubeGroupBrief
	{
		public string id { get; private set; }
		public string name { get; private set; }

		public YoutubeGroupBrief( string id, string name )
		{
			this.id = id;
			this.name = name;
		}
	}

	public class YoutubeApiError : UnityEvent<string> { }
	public class YoutubeUploadSuccess : UnityEvent<string> { }
}
