/*
 * Holds retirement income amounts: the single-payment and installment totals, the daily amount,
 * and the accumulable and non-accumulable income.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class JubilacionPensionRetiro
{
	public decimal TotalUnaExhibicion { get; set; }

	public decimal TotalParcialidad { get; set; }

	public decimal MontoDiario { get; set; }

	public decimal IngresoAcumulable { get; set; }

	public decimal IngresoNoAcumulable { get; set; }
}
