/*
 * Holds income totals, the list of income items and two sub-records, all starting as new objects
 * rather than null. Enumerating an instance walks ListaPercepciones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
[SuppressMessage("Critical Code Smell", "S3242:Method parameters should be declared with base types", Justification = "<Pending>")]
public class Percepciones : IEnumerable<Percepcion>
{
	public decimal TotalSueldos { get; set; }

	public decimal TotalSeparacionIndemnizacion { get; set; }

	public decimal TotalJubilacionPensionRetiro { get; set; }

	public decimal TotalGravado { get; set; }

	public decimal TotalExento { get; set; }

	public List<Percepcion> ListaPercepciones { get; set; } = [];

	public JubilacionPensionRetiro JubilacionPensionRetiro { get; set; } = new();

	public SeparacionIndemnizacion SeparacionIndemnizacion { get; set; } = new();

	/// <summary>
	/// Reads ListaPercepciones at call time, so a list assigned through its setter is what later
	/// enumerations return.
	/// </summary>
	public IEnumerator<Percepcion> GetEnumerator()
	{
		return ListaPercepciones.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
