/*
 * Holds one fuel statement line item in settable properties. Strings start empty, amounts start at
 * zero and the tax list starts as a new empty list, so a fresh instance has no null members.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class ConceptoEstadoDeCuentaCombustible
{
	public string Identificador { get; set; } = string.Empty;

	public string Fecha { get; set; } = string.Empty;

	public string Rfc { get; set; } = string.Empty;

	public string ClaveEstacion { get; set; } = string.Empty;

	public string TipoCombustible { get; set; } = string.Empty;

	public decimal Cantidad { get; set; } = 0;

	public string Unidad { get; set; } = string.Empty;

	public string NombreCombustible { get; set; } = string.Empty;

	public string FolioOperacion { get; set; } = string.Empty;

	public decimal ValorUnitario { get; set; } = 0;

	public decimal Importe { get; set; } = 0;

	/// <summary>
	/// Each instance starts with its own empty list of tax transfers.
	/// </summary>
	public List<Traslado> Traslados { get; set; } = [];
}
