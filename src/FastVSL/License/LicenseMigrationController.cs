using UnityEngine;

namespace FastVSL.License
{
	/// <summary>
	/// The one store of the local licence data: a LicenseData kept as JSON in PlayerPrefs. LicenseInfo
	/// writes it; the start-up check, the offline check and deactivation read it.
	/// </summary>
	public static class LicenseMigrationController
	{
		const string _DATA_KEY = "LicenseData";

		/// <summary>
		/// The stored licence data; an empty LicenseData (no key) when nothing or something unreadable
		/// is stored. A fresh copy each call: changing it changes nothing stored.
		/// </summary>
		public static LicenseData SingletonData()
		{
			var json = PlayerPrefs.GetString(_DATA_KEY, string.Empty);
			if (string.IsNullOrEmpty(json))
			{
				return new LicenseData();
			}

			try
			{
				return JsonUtility.FromJson<LicenseData>(json) ?? new LicenseData();
			}
			catch (System.Exception)
			{
				return new LicenseData();
			}
		}

		internal static void Store(LicenseData data)
		{
			PlayerPrefs.SetString(_DATA_KEY, data == null ? string.Empty : JsonUtility.ToJson(data));
			PlayerPrefs.Save();
		}
	}
}
