/*
 * Serializable shape of an error response body: an array of entries, each with a numeric code, a
 * string code and a message.
 */
using System;

namespace FastVSL.AssetStore
{
	[Serializable]
	public class ErrorResponse
	{
		public ErrorData[] errors;

		[Serializable]
		public class ErrorData
		{
			public int code;
			public string error_code;
			public string message;
		}
	}
}
