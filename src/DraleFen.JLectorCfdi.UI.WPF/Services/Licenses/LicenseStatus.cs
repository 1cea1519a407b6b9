/*
 * Status built by the licence gate. Message is set only when the licence is invalid, and
 * DaysRemaining and IsTrial only when it is valid.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;

public class LicenseStatus
{
	public bool IsValid { get; init; }

	public string? Message { get; init; }

	public int DaysRemaining { get; init; }

	public bool IsTrial { get; init; }
}
