/*
 * Holds one withheld tax: its code, base, amount and payment type, with zero and empty defaults.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class ImpRetenido
{
	public string ImpuestoRet { get; set; } = string.Empty;

	public decimal BaseRet { get; set; }

	public decimal MontoRet { get; set; }

	public string TipoPagoRet { get; set; } = string.Empty;
}
