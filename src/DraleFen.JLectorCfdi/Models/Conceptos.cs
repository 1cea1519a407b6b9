/*
 * Keeps a list of Concepto items, enumerable and indexable, and derives tax sums and text from it.
 * The tax methods walk each item's transferred or withheld taxes and add up the bases or amounts
 * that match a tax code, rate and factor type. The text methods build one string per call and cut
 * it to 32767 characters. GetBaseCeroContable reuses GetBaseImpuesto and records error codes in a
 * list that GetErrores returns, so codes build up across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility", Justification = "<Pending>")]
[SuppressMessage("Critical Code Smell", "S3242:Method parameters should be declared with base types", Justification = "<Pending>")]
public class Conceptos : IEnumerable<Concepto>
{
	/// <summary>
	/// Upper length of each string that GetConceptosDesglose and ConcatenateIdWithConcepts return;
	/// longer text is cut, not rejected.
	/// </summary>
	private const int _caracteresMaximosPorCelda = 32767;
	/// <summary>
	/// Error codes appended by GetBaseCeroContable; nothing in this class clears it.
	/// </summary>
	private readonly List<string> _errores = [];
	private readonly List<Concepto> _conceptos = [];

	public Concepto this[int index]
	{
		get { return _conceptos[index]; }
		set { _conceptos[index] = value; }
	}

	public IEnumerator<Concepto> GetEnumerator()
	{
		return _conceptos.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void Add(Concepto concepto)
	{
		_conceptos.Add(concepto);
	}

	/// <summary>
	/// Sums the Base of matching taxes over all items. Transferred taxes must match the code and
	/// the exact rate, and their TipoFactor must not be "Exento"; withheld taxes match on the code
	/// alone, so tasa is ignored. Example: IVA transfers with base 100 and base 50, both at 0.16,
	/// give 150. Any other Imptos value returns 0.
	/// </summary>
	public decimal GetBaseImpuesto(string claveImpuesto, decimal tasa, Imptos impuestos)
	{
		decimal totalBaseImpuesto = 0;

		switch (impuestos)
		{
			case Imptos.Trasladados:
				foreach (var concepto in _conceptos)
				{
					foreach (var impuesto in concepto.Impuestos.Traslados)
					{
						if (impuesto.Impuesto == claveImpuesto && impuesto.TasaOCuota == tasa && impuesto.TipoFactor != "Exento")
							totalBaseImpuesto += impuesto.Base;
					}
				}
				break;

			case Imptos.Retenidos:
				foreach (var concepto in _conceptos)
				{
					foreach (var impuesto in concepto.Impuestos.Retenciones)
					{
						if (impuesto.Impuesto == claveImpuesto)
							totalBaseImpuesto += impuesto.Base;
					}
				}
				break;
		}
		return totalBaseImpuesto;
	}

	/// <summary>
	/// Uses the same filters as GetBaseImpuesto but adds Importe instead of Base.
	/// </summary>
	public decimal GetImporteImpuesto(string claveImpuesto, decimal tasa, Imptos impuestos)
	{
		decimal totalImporteImpuesto = 0;

		switch (impuestos)
		{
			case Imptos.Trasladados:
				foreach (var concepto in _conceptos)
				{
					foreach (var impuesto in concepto.Impuestos.Traslados)
					{
						if (impuesto.Impuesto == claveImpuesto && impuesto.TasaOCuota == tasa && impuesto.TipoFactor != "Exento")
							totalImporteImpuesto += impuesto.Importe;
					}
				}
				break;

			case Imptos.Retenidos:
				foreach (var concepto in _conceptos)
				{
					foreach (var impuesto in concepto.Impuestos.Retenciones)
					{
						if (impuesto.Impuesto == claveImpuesto)
							totalImporteImpuesto += impuesto.Importe;
					}
				}
				break;
		}
		return totalImporteImpuesto;
	}

	/// <summary>
	/// Joins fields with '|' and items with 'ƒ'. A null catalog is replaced by a new CatalogoCfdi,
	/// whose Impuesto dictionary turns tax codes into the names written out.
	/// </summary>
	public string GetConceptosDesglose(CatalogoCfdi? catalogo = null)
	{
		//StringBuilder to accumulate the concatenated names.
		var concatenatedText = new StringBuilder();

		int counter = 0;

		if (catalogo == null)
			catalogo = new CatalogoCfdi();

		// Iterate over the Productos and append their names with a separator.
		foreach (var concepto in _conceptos)
		{
			// Add a separator only between products, not at the beginning or end.
			counter++;
			if (counter > 1)
				concatenatedText.Append('ƒ');

			concatenatedText.Append($"N°Identificacion:{concepto.NoIdentificacion}");
			concatenatedText.Append($"|ClaveProdServ:{concepto.ClaveProdServ}");
			concatenatedText.Append($"|ClaveUnidad:{concepto.ClaveUnidad}");
			concatenatedText.Append($"|Unidad:{concepto.Unidad}");
			concatenatedText.Append($"|ValorUnitario:{concepto.ValorUnitario}");
			concatenatedText.Append($"|Cantidad:{concepto.Cantidad}");
			// The Importe label takes Subtotal, not the Importe property that GetSumaImportes adds
			// up.
			concatenatedText.Append($"|Importe:{concepto.Subtotal}");
			concatenatedText.Append($"|Descripcion:{concepto.Descripcion}");

			// A tax whose code is not in the catalog is left out, and the counter grows only for
			// taxes that are written, so the numbering runs 1, 2, 3 with no gaps.
			int impuestosTrasladado = 1;
			foreach (var impoTrasladados in concepto.Impuestos.Traslados)
			{
				if (catalogo.Impuesto.TryGetValue(impoTrasladados.Impuesto, out string? nombreImpuesto))
				{
					concatenatedText.Append($"|ImpuestoTrasladado[{impuestosTrasladado++}]");
					concatenatedText.Append($"|BaseIT:{impoTrasladados.Base}");
					concatenatedText.Append($"|ImpuestoT:{nombreImpuesto}");
					concatenatedText.Append($"|TipoFactorIT:{impoTrasladados.TipoFactor}");
					concatenatedText.Append($"|TasaOCuotaIT:{impoTrasladados.TasaOCuota}");
					concatenatedText.Append($"|ImporteIT:{impoTrasladados.Importe}");
				}
			}

			int impuestosRetenidos = 1;
			foreach (var impoRetenido in concepto.Impuestos.Retenciones)
			{
				if (catalogo.Impuesto.TryGetValue(impoRetenido.Impuesto, out string? nombreImpuesto))
				{
					concatenatedText.Append($"|ImpuestoRetenido[{impuestosRetenidos++}]");
					concatenatedText.Append($"|BaseIR:{impoRetenido.Base}");
					concatenatedText.Append($"|ImpuestoR:{nombreImpuesto}");
					concatenatedText.Append($"|TipoFactorIR:{impoRetenido.TipoFactor}");
					concatenatedText.Append($"|TasaOCuotaIR:{impoRetenido.TasaOCuota}");
					concatenatedText.Append($"|ImporteIR:{impoRetenido.Importe}");
				}
			}
		}

		// The cut can fall inside a field or an item.
		if (concatenatedText.Length > _caracteresMaximosPorCelda)
			return concatenatedText.ToString()[.._caracteresMaximosPorCelda];

		return concatenatedText.ToString();
	}

	/// <summary>
	/// Returns the live list, so codes added by later calls show up for the caller.
	/// </summary>
	internal List<string> GetErrores()
	{
		return _errores;
	}

	/// <summary>
	/// Sums Base only where the code matches and TipoFactor is "Exento", with no rate check; these
	/// are the lines that GetBaseImpuesto leaves out.
	/// </summary>
	public decimal GetTotalBaseExento(string claveImpuesto)
	{
		decimal totalBaseExento = 0;

		foreach (var concepto in _conceptos)
		{
			foreach (var impuesto in concepto.Impuestos.Traslados)
			{
				if (impuesto.Impuesto == claveImpuesto && impuesto.TipoFactor == "Exento")
					totalBaseExento += impuesto.Base;
			}
		}

		return totalBaseExento;
	}

	/// <summary>
	/// Returns the internal list itself, so changes made through it change this collection.
	/// </summary>
	public List<Concepto> GetConceptos()
	{
		return _conceptos;
	}

	/// <summary>
	/// The uuid is used only when folio is null or empty.
	/// </summary>
	public string GetConceptosDespacho(string? folio, string uuid)
	{
		string concatenatedConcepts = string.Join(", ", _conceptos.Select(c => c.Descripcion));

		if (string.IsNullOrEmpty(folio))
			return ConcatenateIdWithConcepts(uuid, concatenatedConcepts);

		return ConcatenateIdWithConcepts(folio, concatenatedConcepts);
	}

	private static string ConcatenateIdWithConcepts(string id, string concatenatedConcepts)
	{
		string result = concatenatedConcepts;

		// Keeps at most the last four characters: folio "A12345" with descriptions "Diesel" and
		// "Aceite" gives "F-2345 Diesel, Aceite".
		if (id.Length <= 4)
			result = "F-" + id + " " + result;
		else
			result = "F-" + id[(id.Length - 4)..] + " " + result;

		if (result.Length > _caracteresMaximosPorCelda)
			return result[.._caracteresMaximosPorCelda];

		return result;
	}

	public decimal GetSumaImportes()
	{
		return _conceptos.Sum(concepto => concepto.Importe);
	}

	/// <summary>
	/// Takes the non-exempt IVA base at rate 0 and subtracts the base and amount of every IEPS
	/// transfer, whatever its factor. Example: an IVA 0% base of 108 with an IEPS base of 100 and
	/// an IEPS amount of 8 gives 0.
	/// </summary>
	public decimal GetBaseCeroContable()
	{
		decimal totalBaseIEPS = 0;
		decimal totalIEPS = 0;

		foreach (var item in _conceptos)
		{
			foreach (var impuestosT in item.Impuestos.Traslados)
			{
				if (impuestosT.Impuesto == Impuestos.IEPS)
				{
					totalBaseIEPS = totalBaseIEPS + impuestosT.Base;
					totalIEPS = totalIEPS + impuestosT.Importe;
				}
			}
		}

		decimal result = GetBaseImpuesto(Impuestos.IVA, Impuestos.IVA0, Imptos.Trasladados) - totalBaseIEPS - totalIEPS;
		// With an IVA 0% base of 0 and the same IEPS, the result is -108 and its absolute value
		// 108 equals 100 + 8, so the code is added. Each such call adds another entry.
		if ((System.Math.Abs(result) == totalBaseIEPS + totalIEPS))
			_errores.Add("IVA-BASECERO");

		return result;
	}

	/// <summary>
	/// Picks which tax list GetBaseImpuesto and GetImporteImpuesto walk.
	/// </summary>
	[Flags]
	public enum Imptos
	{
		Trasladados = 0,
		Retenidos = 1,
	}
}
