using System;

namespace FastVSL.License
{
	/// <summary>
	/// The codes the licence server answers with, plus the two the client makes up itself:
	/// NETWORK_ERROR (no answer, or the server address is not set) and UNKNOWN_FORMAT (an answer that
	/// cannot be read).
	/// </summary>
	public enum LicenseResponseStatus
	{
		OK,
		UNKNOWN_FORMAT,
		NETWORK_ERROR,
		LICENSE_EMPTY,
		LICENSE_NOT_FOUND,
		LICENSE_DISABLED,
		LICENSE_EXPIRED,
		NO_ACTIVATION_FOUND,
		NO_SPARE_ACTIVATIONS,
		NO_REACTIVATION_ALLOWED
	}

	/// <summary>
	/// One answer of the licence server. SchemeId names the product the licence belongs to;
	/// ExpiresDate ("yyyy-MM-dd HH:mm:ss", UTC) is kept for the offline check.
	/// </summary>
	[Serializable]
	public class LicenseResponse
	{
		/// <summary>Not OK until an answer says so.</summary>
		public LicenseResponseStatus Code = LicenseResponseStatus.UNKNOWN_FORMAT;
		public string SchemeId = string.Empty;
		public string LicenseKey = string.Empty;
		public string Message = string.Empty;
		public string ExpiresDate = string.Empty;
	}
}
