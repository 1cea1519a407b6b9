/*
 * Holds a document's tax totals and its lists of transferred and withheld taxes. It also holds
 * shared constants: three tax codes as strings and a set of rates as decimal fractions, which
 * Conceptos compares exactly against TasaOCuota.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
public class Impuestos
{
	/// <summary>
	/// Codes are compared as strings, so "002" matches but "2" does not.
	/// </summary>
	public const string ISR = "001";
	public const string IVA = "002";
	public const string IEPS = "003";

	public static readonly decimal ISR10 = 10;

	public static readonly decimal IVA0 = 0;
	/// <summary>
	/// Stored as exact decimals, for example 16M / 100M = 0.16, so an equality check matches
	/// 0.160000 but not 0.1600001.
	/// </summary>
	public static readonly decimal IVA16 = 16M / 100M;
	public static readonly decimal IVA8 = 8M / 100M;

	public static readonly decimal IEPS265 = 265M / 1000M;
	public static readonly decimal IEPS30 = 3M / 10M;
	public static readonly decimal IEPS53 = 53M / 100M;
	public static readonly decimal IEPS50 = 5M / 10M;
	public static readonly decimal IEPS160 = 16M / 10M;
	public static readonly decimal IEPS304 = 304M / 1000M;
	public static readonly decimal IEPS25 = 25M / 100M;
	public static readonly decimal IEPS9 = 9M / 100M;
	public static readonly decimal IEPS8 = 8M / 100M;
	public static readonly decimal IEPS7 = 7M / 100M;
	public static readonly decimal IEPS6 = 6M / 100M;
	public static readonly decimal IEPS3 = 3M / 100M;
	public static readonly decimal IEPS0 = 0;

	public decimal TotalImpuestosTrasladados { get; set; }

	public decimal TotalImpuestosRetenidos { get; set; }

	public Dictionary<string, string> ImptoName { get; set; } = [];

	public List<Traslado> Traslados { get; set; } = [];

	public List<Retencion> Retenciones { get; set; } = [];

	/// <summary>
	/// Adds the three code-to-name pairs and returns this for chaining. Dictionary.Add throws when
	/// a key is already present, so a second call on the same instance fails.
	/// </summary>
	public Impuestos FillDictionaryTaxesNames()
	{
		ImptoName.Add(ISR, "ISR");
		ImptoName.Add(IVA, "IVA");
		ImptoName.Add(IEPS, "IEPS");

		return this;
	}
}
