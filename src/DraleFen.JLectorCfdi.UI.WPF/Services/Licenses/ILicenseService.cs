/*
 * Contract for validating a local JWT and checking whether it authorizes an RFC.
 */
using System.Security.Claims;

namespace DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;

public interface ILicenseService
{
	ClaimsPrincipal? ValidateLocalToken(string jwtToken);
	bool IsRfcAuthorized(string jwtToken, string currentXmlRfc);
}
