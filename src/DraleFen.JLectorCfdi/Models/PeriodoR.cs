/*
 * Holds a period's start month, end month and fiscal year as strings that default to empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class PeriodoR
{
	public string MesIni { get; set; } = string.Empty;

	public string MesFin { get; set; } = string.Empty;

	public string Ejercicio { get; set; } = string.Empty;
}
