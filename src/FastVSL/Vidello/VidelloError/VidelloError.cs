/*
 * JsonUtility shapes for an error response body, from which the controller reads status and
 * metadata.error.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.Vidello.VidelloError
{
	[Serializable, UsedImplicitly]
	public class VidelloError
	{
		public string code;
		public string message;
		public VidelloErrorMetadata metadata;
		public int status;
	}

	[Serializable]
	public class VidelloErrorMetadata
	{
		public string error;
	}
}
