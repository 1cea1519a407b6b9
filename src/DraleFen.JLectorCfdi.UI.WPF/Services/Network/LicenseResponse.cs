namespace DraleFen.JLectorCfdi.UI.WPF.Services.Network;

/// <summary>The licence server's answer: the signed licence token (JWT) when it grants one.</summary>
public class LicenseResponse
{
	/// <summary>
	/// The token is kept only when Success is true and Token is non-empty.
	/// </summary>
	public bool Success { get; set; }

	public string? Token { get; set; }

	public string? Message { get; set; }
}
