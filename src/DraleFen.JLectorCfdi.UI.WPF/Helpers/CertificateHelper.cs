using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

public static class CertificateHelper
{
	/// <summary>
	/// Opens a .pfx with its password: the RFC is the one the SAT puts before "/" in the subject's
	/// x500UniqueIdentifier (OID 2.5.4.45), the expiration is NotAfter in "s" format.
	/// </summary>
	public static bool TryOpenPfx(string pfxPath, string password, out string rfc, out string expiration)
	{
		rfc = string.Empty;
		expiration = string.Empty;

		// A wrong password, an unreadable file or a bad path returns false with both outputs
		// empty. Other exceptions propagate.
		try
		{
			using X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, password);

			// Multi-valued RDNs are skipped. Without the OID the RFC is empty but the call still
			// succeeds. For "X / Y" the RFC is "X".
			rfc = certificate.SubjectName.EnumerateRelativeDistinguishedNames()
				.FirstOrDefault(name => !name.HasMultipleElements && name.GetSingleElementType().Value == "2.5.4.45")?
				.GetSingleElementValue()?.Split('/')[0].Trim() ?? string.Empty;
			// "s" gives a sortable ISO 8601 form without an offset, in NotAfter's local time.
			expiration = certificate.NotAfter.ToString("s");

			return true;
		}
		catch (Exception ex) when (ex is CryptographicException or IOException or UnauthorizedAccessException or ArgumentException)
		{
			return false;
		}
	}
}
