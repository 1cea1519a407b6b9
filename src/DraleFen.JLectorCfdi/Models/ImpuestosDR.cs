/*
 * Holds the transferred and withheld taxes of one related document, each list starting empty.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class ImpuestosDR
{
	public List<TrasladoDR> TrasladosDR { get; set; } = [];

	public List<RetencionDR> RetencionesDR { get; set; } = [];
}
