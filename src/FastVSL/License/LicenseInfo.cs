using System;
using System.Globalization;
using UnityEngine;

namespace FastVSL.License
{
	/// <summary>
	/// The local licence state and the offline rules. A licence is stored only after the server
	/// answered OK (SetLicense), with the time of that check. When the server cannot be reached the
	/// stored licence still counts while: the clock was not set back (TimeWasRewind), its expiry date
	/// has not passed, and the last successful online check is less than seven days old
	/// (IsSevenDaysPassed). Times are UTC Unix seconds.
	/// </summary>
	public static class LicenseInfo
	{
		/// <summary>PlayerPrefs key of the latest time the program saw (Unix seconds, UTC), kept to
		/// notice a clock set back.</summary>
		public const string LastSeenKey = "LicenseLastSeen";
		/// <summary>How far the clock may go back (time sync, small corrections) before it counts as
		/// rewound.</summary>
		const long _REWIND_TOLERANCE_SECONDS = 10 * 60;
		const long _OFFLINE_PERIOD_SECONDS = 7 * 24 * 60 * 60;
		const string _EXPIRY_FORMAT = "yyyy-MM-dd HH:mm:ss";
		/// <summary>The value of LicenseData.License for an activated licence.</summary>
		const int _ACTIVE = 1;

		static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		static long LastSeen
		{
			get
			{
				long value;
				return long.TryParse(PlayerPrefs.GetString(LastSeenKey, "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0L;
			}
			set
			{
				PlayerPrefs.SetString(LastSeenKey, value.ToString(CultureInfo.InvariantCulture));
				PlayerPrefs.Save();
			}
		}

		/// <summary>The stored key; empty when there is none.</summary>
		public static string LicenseKey
		{
			get { return LicenseMigrationController.SingletonData().LicenseKey ?? string.Empty; }
		}

		/// <summary>
		/// Stores the licence the server has just confirmed (only an OK answer is stored) and marks
		/// now as the last successful online check and the latest time seen.
		/// </summary>
		public static void SetLicense(string key, LicenseResponse response)
		{
			if (response == null || response.Code != LicenseResponseStatus.OK || string.IsNullOrEmpty(key))
			{
				return;
			}

			var now = Now;
			LicenseMigrationController.Store(new LicenseData
			{
				LicenseKey = key,
				SchemeId = response.SchemeId ?? string.Empty,
				ExpiresDate = response.ExpiresDate ?? string.Empty,
				License = _ACTIVE,
				LastCheck = now,
				NextCheck = now + _OFFLINE_PERIOD_SECONDS
			});
			LastSeen = now;
		}

		/// <summary>Forgets the stored licence. The latest time seen is kept.</summary>
		public static void ClearLicenseInfo()
		{
			LicenseMigrationController.Store(new LicenseData());
		}

		/// <summary>
		/// True only for a stored, activated licence whose expiry date is readable and not passed,
		/// with the clock not set back and the last online check less than seven days old.
		/// </summary>
		public static bool IsLicenseValidAndActive()
		{
			var data = LicenseMigrationController.SingletonData();
			if (string.IsNullOrEmpty(data.LicenseKey) || data.License != _ACTIVE || TimeWasRewind || IsSevenDaysPassed)
			{
				return false;
			}

			DateTime expires;
			return DateTime.TryParseExact(data.ExpiresDate, _EXPIRY_FORMAT, CultureInfo.InvariantCulture,
					       DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out expires)
			       && DateTime.UtcNow <= expires;
		}

		/// <summary>
		/// True when the clock now reads earlier (beyond a small tolerance) than the latest time the
		/// program saw or than the last successful online check.
		/// </summary>
		public static bool TimeWasRewind
		{
			get
			{
				var now = Now;
				var lastCheck = LicenseMigrationController.SingletonData().LastCheck;
				return now + _REWIND_TOLERANCE_SECONDS < LastSeen
				       || (lastCheck > 0 && now + _REWIND_TOLERANCE_SECONDS < lastCheck);
			}
		}

		/// <summary>
		/// Called on each offline start that passed the rewind and expiry checks: moves the latest
		/// time seen forward to now (never back), so a later rewind is noticed.
		/// </summary>
		public static void UpdateOfflineLicense()
		{
			var now = Now;
			if (now > LastSeen)
			{
				LastSeen = now;
			}
		}

		/// <summary>
		/// True when no successful online check is stored, or the last one is seven days old or more
		/// (or lies ahead of the clock): the licence must be checked online again.
		/// </summary>
		public static bool IsSevenDaysPassed
		{
			get
			{
				var lastCheck = LicenseMigrationController.SingletonData().LastCheck;
				var now = Now;
				return lastCheck <= 0 || now + _REWIND_TOLERANCE_SECONDS < lastCheck || now - lastCheck >= _OFFLINE_PERIOD_SECONDS;
			}
		}
	}
}
