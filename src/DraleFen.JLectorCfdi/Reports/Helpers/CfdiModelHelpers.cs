/*
 * Flattens a parsed Cfdi into the CfdiModel used as one report row. Issuer, receiver and voucher
 * fields are copied over, per-rate tax bases and amounts are computed from the concepts, and
 * payment and payroll complement data are joined into strings or summed. A second extension flips
 * the sign of the money fields of a list of models in place. Both are extension methods, chained
 * on a Cfdi or a List<CfdiModel>, and the conversion uses one catalog instance held by the class.
 */
using DraleFen.JLectorCfdi.Models;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace DraleFen.JLectorCfdi.Reports.Helpers;

public static class CfdiModelHelpers
{
    /// <summary>
    /// Builds a new model on each call. Each tax column pair comes from two calls on the concepts,
    /// one for the base and one for the amount, keyed by tax kind, rate and the transferred or
    /// retained side. RetencionISR and RetencionIVA read the retained side with the ISR10 and IVA16
    /// keys.
    /// </summary>
    public static CfdiModel ConvertCfdiToCfdiModel(this Cfdi cfdi)
    {
        // Dates use the invariant sortable pattern yyyy-MM-ddTHH:mm:ss. Payment fields join one
        // value per payment with ", ", so two payments give two entries and no payments give an
        // empty string; DocumentosRelacionados flattens the document ids of every payment into one
        // list. IsrRetenido sums payroll deductions whose type merely contains the substring 002,
        // not only those equal to it. ComprobacionDelTotal starts at 0 and Errores starts empty.
        var cfdiModel = new CfdiModel()
        {
            UUID = cfdi.UUID,
            RFCEmisor = cfdi.Emisor.RFC,
            NombreEmisor = cfdi.Emisor.Nombre,
            RegimenFiscal = cfdi.Emisor.RegimenFiscal,
            RFCReceptor = cfdi.Receptor.RFC,
            NombreReceptor = cfdi.Receptor.Nombre,
            DomicilioFiscalReceptor = cfdi.Receptor.DomicilioFiscalReceptor,
            ResidenciaFiscal = cfdi.Receptor.ResidenciaFiscal,
            NumRegIdTrib = cfdi.Receptor.NumRegIdTrib,
            RegimenFiscalReceptor = cfdi.Receptor.RegimenFiscalReceptor,
            UsoCFDI = cfdi.Receptor.UsoCFDI,
            TipoDeComprobante = cfdi.Comprobante.TipoComprobante,
            Fecha = cfdi.Comprobante.Fecha.ToString("s", CultureInfo.InvariantCulture),
            Serie = cfdi.Comprobante.Serie,
            Folio = cfdi.Comprobante.Folio,
            Conceptos = cfdi.Conceptos.GetConceptosDesglose(_catalogoCfdi),
            ConceptosDespacho = cfdi.Conceptos.GetConceptosDespacho(cfdi.Comprobante.Folio, cfdi.UUID),
            Importe = cfdi.Comprobante.Importe,
            Descuento = cfdi.Comprobante.Descuento,
            Subtotal = cfdi.Comprobante.Subtotal,
            BaseIEPS0 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS0, Conceptos.Imptos.Trasladados),
            BaseIEPS03 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS3, Conceptos.Imptos.Trasladados),
            IEPS03 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS3, Conceptos.Imptos.Trasladados),
            BaseIEPS06 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS6, Conceptos.Imptos.Trasladados),
            IEPS06 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS6, Conceptos.Imptos.Trasladados),
            BaseIEPS07 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS7, Conceptos.Imptos.Trasladados),
            IEPS07 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS7, Conceptos.Imptos.Trasladados),
            BaseIEPS08 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS8, Conceptos.Imptos.Trasladados),
            IEPS08 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS8, Conceptos.Imptos.Trasladados),
            BaseIEPS09 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS9, Conceptos.Imptos.Trasladados),
            IEPS09 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS9, Conceptos.Imptos.Trasladados),
            BaseIEPS25 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS25, Conceptos.Imptos.Trasladados),
            IEPS25 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS25, Conceptos.Imptos.Trasladados),
            BaseIEPS265 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS265, Conceptos.Imptos.Trasladados),
            IEPS265 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS265, Conceptos.Imptos.Trasladados),
            BaseIEPS30 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS30, Conceptos.Imptos.Trasladados),
            IEPS30 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS30, Conceptos.Imptos.Trasladados),
            BaseIEPS304 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS304, Conceptos.Imptos.Trasladados),
            IEPS304 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS304, Conceptos.Imptos.Trasladados),
            BaseIEPS50 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS50, Conceptos.Imptos.Trasladados),
            IEPS50 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS50, Conceptos.Imptos.Trasladados),
            BaseIEPS53 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS53, Conceptos.Imptos.Trasladados),
            IEPS53 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS53, Conceptos.Imptos.Trasladados),
            BaseIEPS160 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IEPS, Impuestos.IEPS160, Conceptos.Imptos.Trasladados),
            IEPS160 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IEPS, Impuestos.IEPS160, Conceptos.Imptos.Trasladados),
            BaseIVA0 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IVA, Impuestos.IVA0, Conceptos.Imptos.Trasladados),
            BaseIVA0cont = cfdi.Conceptos.GetBaseCeroContable(),
            BaseIVA8 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IVA, Impuestos.IVA8, Conceptos.Imptos.Trasladados),
            IVA8 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IVA, Impuestos.IVA8, Conceptos.Imptos.Trasladados),
            BaseIVA16 = cfdi.Conceptos.GetBaseImpuesto(Impuestos.IVA, Impuestos.IVA16, Conceptos.Imptos.Trasladados),
            IVA16 = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IVA, Impuestos.IVA16, Conceptos.Imptos.Trasladados),
            ExentoDeIVA = cfdi.Conceptos.GetTotalBaseExento(Impuestos.IVA),
            RetencionISR = cfdi.Conceptos.GetImporteImpuesto(Impuestos.ISR, Impuestos.ISR10, Conceptos.Imptos.Retenidos),
            RetencionIVA = cfdi.Conceptos.GetImporteImpuesto(Impuestos.IVA, Impuestos.IVA16, Conceptos.Imptos.Retenidos),
            Total = cfdi.Comprobante.Total,
            Estatus = cfdi.Estatus,
            EsCancelable = cfdi.EsCancelable,
            EstatusCancelacion = cfdi.EstatusCancelacion,
            ValidacionEFOS = cfdi.ValidacionEFOS,
            ComprobacionDelTotal = 0M,
            FormaDePago = cfdi.Comprobante.FormaPago,
            MetodoDePago = cfdi.Comprobante.MetodoPago,
            Version = cfdi.Comprobante.Version,
            Moneda = cfdi.Comprobante.Moneda,
            TipoDeCambio = cfdi.Comprobante.TipoCambio,
            TipoDeRelacion = cfdi.CfdiRelacionados.TipoRelacion,
            UUIDRelacionado = cfdi.CfdiRelacionados.GetUUIDRelacionados(),
            FechaDePagoComplemento = string.Join(", ", cfdi.ComplementoPagos.Pagos.Select(p => p.FechaPago)),
            FormaDePagoComplemento = string.Join(", ", cfdi.ComplementoPagos.Pagos.Select(p => p.FormaDePagoP)),
            MonedaPagoComplemento = string.Join(", ", cfdi.ComplementoPagos.Pagos.Select(p => p.MonedaP)),
            MontoPagoComplemento = cfdi.ComplementoPagos.GetTotalPagos(),
            DocumentosRelacionados = string.Join(", ", cfdi.ComplementoPagos.Pagos
                .SelectMany(pago => pago.DocumentosRelacionados
                .Select(dr => dr.IdDocumento))),
            DetallePagos = cfdi.ComplementoPagos.GetPagosConcatenados(),
            InformacionGlobalPeriodicidad = cfdi.InformacionGlobal.Periodicidad,
            InformacionGlobalMeses = cfdi.InformacionGlobal.Meses,
            InformacionGlobalAño = cfdi.InformacionGlobal.Año.ToString(),
            FechaTimbrado = cfdi.Comprobante.FechaTimbrado.ToString("s", CultureInfo.InvariantCulture),
            FechaInicialPago = cfdi.ComplementoNomina.FechaInicialPago,
            FechaFinalPago = cfdi.ComplementoNomina.FechaFinalPago,
            FechaPago = cfdi.ComplementoNomina.FechaPago,
            IsrRetenido = cfdi.ComplementoNomina.Deducciones.ListaDeducciones
                .Where(x => x.TipoDeduccion.Contains("002")).Sum(x => x.Importe),
            Errores = ""
        };

        return cfdiModel;
    }

    /// <summary>
    /// Negates, in place, the amount, discount, subtotal, base, tax and total fields of every model
    /// in the list; Total 116 becomes -116, and calling it twice restores the original signs. An
    /// empty list is left unchanged, and fields not listed here, such as MontoPagoComplemento,
    /// IsrRetenido and ComprobacionDelTotal, keep their sign.
    /// </summary>
    public static void SwitchToNegative(this List<CfdiModel> cfdis)
    {
        foreach (var item in cfdis)
        {
            // The fields negated below are the same money columns that
            // DataTableInvoicesReaderFormat rounds, plus Importe, Descuento and Subtotal;
            // multiplying by -1 leaves zero values at 0.
            item.Importe *= (-1);
            item.Descuento *= (-1);
            item.Subtotal *= (-1);
            item.BaseIEPS0 *= (-1);
            item.BaseIEPS03 *= (-1);
            item.IEPS03 *= (-1);
            item.BaseIEPS06 *= (-1);
            item.IEPS06 *= (-1);
            item.BaseIEPS07 *= (-1);
            item.IEPS07 *= (-1);
            item.BaseIEPS08 *= (-1);
            item.IEPS08 *= (-1);
            item.BaseIEPS09 *= (-1);
            item.IEPS09 *= (-1);
            item.BaseIEPS25 *= (-1);
            item.IEPS25 *= (-1);
            item.BaseIEPS265 *= (-1);
            item.IEPS265 *= (-1);
            item.BaseIEPS30 *= (-1);
            item.IEPS30 *= (-1);
            item.BaseIEPS304 *= (-1);
            item.IEPS304 *= (-1);
            item.BaseIEPS50 *= (-1);
            item.IEPS50 *= (-1);
            item.BaseIEPS53 *= (-1);
            item.IEPS53 *= (-1);
            item.BaseIEPS160 *= (-1);
            item.IEPS160 *= (-1);
            item.BaseIVA0 *= (-1);
            item.BaseIVA0cont *= (-1);
            item.BaseIVA8 *= (-1);
            item.IVA8 *= (-1);
            item.BaseIVA16 *= (-1);
            item.IVA16 *= (-1);
            item.ExentoDeIVA *= (-1);
            item.RetencionISR *= (-1);
            item.RetencionIVA *= (-1);
            item.Total *= (-1);
        }
    }

    /// <summary>
    /// One catalog instance shared by every ConvertCfdiToCfdiModel call; as a static field it is
    /// created before the class is first used.
    /// </summary>
    private static CatalogoCfdi _catalogoCfdi = new CatalogoCfdi();
}
