/*
 * Holds one related document's identifiers, currency and payment method as empty-string defaults,
 * plus its installment number, previous balance and amount paid.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class DocumentoRelacionado
{
	public string Serie { get; set; } = string.Empty;

	public string Folio { get; set; } = string.Empty;

	public string IDDocumento { get; set; } = string.Empty;

	public string Moneda { get; set; } = string.Empty;

	public string MetodoDePago { get; set; } = string.Empty;

	/// <summary>
	/// An int and decimals left unset read as zero.
	/// </summary>
	public int Parcialidad { get; set; }

	public decimal SaldoAnterior { get; set; }

	public decimal ImportePagado { get; set; }
}
