/*
 * Combines token storage, local token validation and the licence server. EnsureTrialStartedAsync
 * requests a trial only when no stored token validates, and it saves a granted token. Both status
 * queries reload and revalidate the stored token on every call. As a result, a token saved at
 * startup is picked up without a restart.
 */
using System.Security.Claims;
using DraleFen.JLectorCfdi.UI.WPF.Services.Network;
using DraleFen.JLectorCfdi.UI.WPF.Services.Storage;

namespace DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;

/// <summary>
/// The licence check every gated job asks: the stored token must be valid (LicenseService); the trial is asked
/// of the licence server at startup.
/// </summary>
public class LicenseGateService(
	ILicenseService licenseService,
	ILicenseApiService licenseApiService,
	TokenStorageService tokenStorage,
	HardwareIdService hardwareIdService) : ILicenseGateService
{
	/// <summary>
	/// Product code sent with the trial request.
	/// </summary>
	private const string _productKey = "JCFDI";

	public async Task EnsureTrialStartedAsync()
	{
		try
		{
			string? token = tokenStorage.LoadToken();
			// A stored token that still validates means no server call is made.
			if (token is not null && licenseService.ValidateLocalToken(token) is not null)
				return;

			LicenseResponse? response = await licenseApiService.ActivateTrialAsync(
				hardwareIdService.GetHardwareId(), _productKey, Environment.MachineName);

			// The token is saved only when a response exists, reports success and carries a
			// non-empty token. Otherwise the stored state is unchanged.
			if (response is { Success: true, Token: { Length: > 0 } newToken })
				tokenStorage.SaveToken(newToken);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// Without a stored token the gated jobs refuse; the program still starts.
		}
	}

	public Task<LicenseStatus> GetCurrentStatusAsync()
	{
		string? token = tokenStorage.LoadToken();
		ClaimsPrincipal? license = token is null ? null : licenseService.ValidateLocalToken(token);

		if (license is null)
		{
			return Task.FromResult(new LicenseStatus
			{
				IsValid = false,
				Message = "No se encontró una licencia válida. Revise su conexión a Internet o active su licencia.",
			});
		}

		// LicenseService returns a principal only when exp parses, so this parse holds for it.
		// Days round up: 1.2 days left gives 2, and 3 hours left gives 1.
		long expires = long.Parse(license.FindFirst("exp")!.Value);
		int daysRemaining = (int)Math.Ceiling((DateTimeOffset.FromUnixTimeSeconds(expires) - DateTimeOffset.UtcNow).TotalDays);

		return Task.FromResult(new LicenseStatus
		{
			IsValid = true,
			DaysRemaining = daysRemaining,
			IsTrial = string.Equals(license.FindFirst("type")?.Value, "trial", StringComparison.OrdinalIgnoreCase),
		});
	}

	public Task<bool> IsRfcAuthorizedAsync(string rfc)
	{
		string? token = tokenStorage.LoadToken();
		// With no stored token, no RFC is authorized.
		return Task.FromResult(token is not null && licenseService.IsRfcAuthorized(token, rfc));
	}
}
