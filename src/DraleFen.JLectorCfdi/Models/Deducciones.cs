/*
 * Holds two deduction totals that start at zero, plus the list of deduction items, which starts as
 * a new empty list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class Deducciones
{
	public decimal TotalOtrasDeducciones { get; set; } = 0;

	public decimal TotalImpuestosRetenidos { get; set; } = 0;

	public List<Deduccion> ListaDeducciones { get; set; } = [];
}
