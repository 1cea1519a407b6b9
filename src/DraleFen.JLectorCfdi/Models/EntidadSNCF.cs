/*
 * Holds a resource origin string and an own-resource amount that defaults to zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class EntidadSNCF
{
	public string OrigenRecurso { get; set; } = string.Empty;

	public decimal MontoRecursoPropio { get; set; }
}
