/*
 * Holds one incapacity record: number of days, incapacity type and the amount.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class Incapacidad
{
	public int DiasIncapacidad { get; set; }

	public string TipoIncapacidad { get; set; } = string.Empty;

	public decimal ImporteMonetario { get; set; }
}
