/*
 * Maps error codes to Spanish explanations. "IVA-BASECERO" is the same code that
 * Conceptos.GetBaseCeroContable records.
 */
using System.Collections.Generic;

namespace DraleFen.JLectorCfdi.Models;

public class DiccionarioErrores
{
	private readonly Dictionary<string, string> _errores = [];

	public DiccionarioErrores()
	{
		// Dictionary.Add throws on a duplicate key, so each code can be added only once.
		_errores.Add("IVA-BASECERO", "Este cfdi no tiene IVA base cero a pesar de tener base e impuesto de IEPS (La base cero de IVA debe ser la suma de la base como el importe del IEPS), este campo de IVA Base Cero Contable es para obtener la base de la tasa cero de IVA real.");
	}
}
