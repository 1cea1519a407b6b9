/*
 * Holds a fuel statement header: version, operation type, account number, subtotal and total, and
 * its line items.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class EstadoDeCuentaCombustible
{
	public string Version { get; set; } = string.Empty;

	public string TipoOperacion { get; set; } = string.Empty;

	public string NumeroDeCuenta { get; set; } = string.Empty;

	public decimal SubTotal { get; set; }

	public decimal Total { get; set; }

	/// <summary>
	/// Starts empty, so callers can add items without a null check.
	/// </summary>
	public List<ConceptoEstadoDeCuentaCombustible> Conceptos { get; set; } = [];
}
