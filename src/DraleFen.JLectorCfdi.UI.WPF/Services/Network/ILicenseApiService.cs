/*
 * Contract for remote license and trial activation, each returning a nullable LicenseResponse.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Services.Network;

public interface ILicenseApiService
{
	Task<LicenseResponse?> ActivateLicenseAsync(
		string licenseKey, string identifier, string hardwareId, string machineName);

	Task<LicenseResponse?> ActivateTrialAsync(string hardwareId, string productKey, string machineName);
}
