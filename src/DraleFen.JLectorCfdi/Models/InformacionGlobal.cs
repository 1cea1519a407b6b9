/*
 * Holds global information text fields: periodicity, months and year, each defaulting to empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class InformacionGlobal
{
	public string Periodicidad { get; set; } = string.Empty;

	public string Meses { get; set; } = string.Empty;

	public string Año { get; set; } = string.Empty;
}
