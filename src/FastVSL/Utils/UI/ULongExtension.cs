/*
 * Formats a byte count with the largest 1024-based unit from B to TB, rounded to one decimal
 * place.
 */
using System;
using UnityEngine;

namespace FastVSL.Utils.UI
{
	public static class ULongExtension
	{
		public static string HumanReadableFileSize(this ulong bytes)
		{
			string[] fileSizeFormats = { "B", "KB", "MB", "GB", "TB" };

			if (bytes == 0)
			{
				return "0" + fileSizeFormats[0];
			}

			// For example, with 1536 bytes, log base 1024 is about 1.06, so the magnitude is 1 and
			// the result is "1.5 KB". Zero is handled above as "0B", with no space.
			int magnitude = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
			double convertedSize = Math.Round(bytes / Math.Pow(1024, magnitude), 1);

			return string.Format("{0} {1}", Math.Sign((decimal)bytes) * convertedSize, fileSizeFormats[magnitude]);
		}
	}
}
