/*
 * Holds the recipient's nationality and both a domestic and a foreign record, each created empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class ReceptorR
{
	public string NacionalidadR { get; set; } = string.Empty;

	public Nacional Nacional { get; set; } = new();

	public Extranjero Extranjero { get; set; } = new();
}
