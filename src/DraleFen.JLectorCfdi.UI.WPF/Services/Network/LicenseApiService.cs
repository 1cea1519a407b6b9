using System.Net.Http;
using System.Net.Http.Json;

namespace DraleFen.JLectorCfdi.UI.WPF.Services.Network;

/// <summary>
/// Asks the licence server, at the address that JCFDI_LICENSE_API_URL gives, through the application's HttpClient.
/// With no address, or no answer, there is no licence (null).
/// </summary>
public class LicenseApiService(HttpClient httpClient) : ILicenseApiService
{
	public Task<LicenseResponse?> ActivateLicenseAsync(string licenseKey, string identifier, string hardwareId, string machineName)
		=> PostAsync("licenses/activate", new { licenseKey, identifier, hardwareId, machineName });

	public Task<LicenseResponse?> ActivateTrialAsync(string hardwareId, string productKey, string machineName)
		=> PostAsync("licenses/trial", new { hardwareId, productKey, machineName });

	private async Task<LicenseResponse?> PostAsync(string path, object request)
	{
		string? server = Environment.GetEnvironmentVariable("JCFDI_LICENSE_API_URL");
		if (string.IsNullOrWhiteSpace(server))
			return null;

		try
		{
			using HttpResponseMessage response = await httpClient.PostAsJsonAsync(new Uri(new Uri(server.TrimEnd('/') + "/"), path), request);
			// Any non-success status is treated the same as no answer.
			return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<LicenseResponse>() : null;
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or UriFormatException)
		{
			return null;
		}
	}
}
