/*
 * Serializable record of a license's key, activation code, hardware id, scheme, expiry and check
 * times; the constructor sets every string to empty and every number to zero, so a fresh instance
 * has no null fields.
 */
using System;

namespace FastVSL.License
{
	[Serializable]
	public class LicenseData
	{
		public string ActivationCode;
		public string ExpiresDate;
		public string HardwareId;
		public long LastCheck;
		public int License;
		public string LicenseKey;
		public long NextCheck;
		public string SchemeId;

		public LicenseData()
		{
			ActivationCode = string.Empty;
			HardwareId = string.Empty;
			LastCheck = 0L;
			License = 0;
			LicenseKey = string.Empty;
			NextCheck = 0L;
			SchemeId = string.Empty;
			ExpiresDate = string.Empty;
		}
	}
}
