/*
 * Converts between hex strings and Unity colors: HexToColor reads RRGGBB with optional AA and
 * ColorToHex writes RRGGBB without alpha.
 */
using System;
using System.Globalization;
using FastVSL.UI.Alerts;
using UnityEngine;

namespace FastVSL.UI.ColorPicker
{
	public static class HexConverter
	{
		#region Public Methods
		// Convert HEX into color
		public static Color HexToColor(string hex)
		{
			// Example: "#F0A" becomes "F0A", is padded to "000F0A", and yields r 0, g 15, b 10.
			hex = hex.Replace("#", string.Empty);
			hex = CorrectHex(hex);

			byte a = 255;
			try
			{
				var r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
				var g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
				var b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
				// Alpha is read only when exactly eight digits remain; otherwise it stays 255.
				if (hex.Length == 8)
					a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);

				return new Color32(r, g, b, a);
			}
			catch (FormatException e)
			{
				Debug.Log("FromatException!!! " + e.Message);
				return Color.white;
			}
		}

		// Convert color into HEX.
		public static string ColorToHex(Color c)
		{
			// Channels are truncated, not rounded: 0.5 × 255 = 127.5 becomes 127, written as "7F".
			return string.Format("{0:X2}{1:X2}{2:X2}", (int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255));
		}

		private static string CorrectHex(string hex)
		{
			if(hex.Length < 6)
			{
				hex = new string('0', 6 - hex.Length) + hex;
			}
			return hex;
		}
		#endregion
	}
}
