/*
 * Holds one withheld tax on a related document: the tax code, factor type, base, rate and amount.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class RetencionDR
{
	public string ImpuestoDR { get; set; } = string.Empty;

	public string TipoFactorDR { get; set; } = string.Empty;

	public decimal BaseDR { get; set; }

	public decimal TasaOCuotaDR { get; set; }

	public decimal ImporteDR { get; set; }
}
