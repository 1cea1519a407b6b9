/*
 * Holds one overtime record: days, hours type, number of hours and the amount paid.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class HorasExtra
{
	public int Dias { get; set; }

	public string TipoHoras { get; set; } = string.Empty;

	public int NumHorasExtra { get; set; }

	public decimal ImportePagado { get; set; }
}
