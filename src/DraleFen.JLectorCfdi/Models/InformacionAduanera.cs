/*
 * Holds one customs document number, which defaults to an empty string.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class InformacionAduanera
{
	public string NumeroPedimento { get; set; } = string.Empty;
}
