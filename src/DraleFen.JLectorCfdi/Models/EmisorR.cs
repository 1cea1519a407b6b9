/*
 * Holds an issuer's RFC, name and tax regime as strings that default to empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class EmisorR
{
	public string RfcE { get; set; } = string.Empty;

	public string NomDenRazSocE { get; set; } = string.Empty;

	public string RegimenFiscalE { get; set; } = string.Empty;
}
