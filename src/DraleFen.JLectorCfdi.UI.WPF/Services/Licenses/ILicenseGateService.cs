/*
 * Contract for checking license status, authorizing an RFC and starting the trial.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;

public interface ILicenseGateService
{
	Task<LicenseStatus> GetCurrentStatusAsync();
	Task<bool> IsRfcAuthorizedAsync(string rfc);
	Task EnsureTrialStartedAsync();
}
