/*
 * Holds a domestic recipient's RFC, name, CURP and fiscal address, all defaulting to empty
 * strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class Nacional
{
	public string RfcR { get; set; } = string.Empty;

	public string NomDenRazSocR { get; set; } = string.Empty;

	public string CurpR { get; set; } = string.Empty;

	public string DomicilioFiscalR { get; set; } = string.Empty;
}
