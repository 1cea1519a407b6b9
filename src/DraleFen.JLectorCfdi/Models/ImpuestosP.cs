/*
 * Holds the transferred and withheld taxes of a payment, each list starting empty.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class ImpuestosP
{
	public List<TrasladoP> TrasladosP { get; set; } = [];

	public List<RetencionP> RetencionesP { get; set; } = [];
}
