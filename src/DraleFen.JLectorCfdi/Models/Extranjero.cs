/*
 * Holds a foreign recipient's tax registration number and name, both defaulting to empty strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class Extranjero
{
	public string NumRegIdTribR { get; set; } = string.Empty;

	public string NomDenRazSocR { get; set; } = string.Empty;
}
