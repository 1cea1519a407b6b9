/*
 * Flattens a list of payment CFDIs into one DataTable, one row per payment, related document and
 * document tax line, with the header repeated on every row. Convert builds the columns through
 * AddColumns. It then walks each Cfdi, payment, related document and TrasladosDR/RetencionesDR
 * entry, adding a row only when a later item at some level needs one, so the first item at each
 * level reuses the row its parent started. The Add* helpers share no state: each writes named
 * columns on whichever row it is given and returns early when its index or list is absent.
 */
using DraleFen.JLectorCfdi.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DraleFen.JLectorCfdi.Converters
{
    internal class CfdiToCfdiPaymentsDataTableConverter
    {
        /// <summary>
        /// Returns a table that has only columns when the list is empty. A null list throws when
        /// the foreach starts. Each Cfdi produces at least one row, even when it has no payments.
        /// </summary>
        public static DataTable Convert(List<Cfdi> paymentsCfdis)
        {
            var dt = new DataTable();

            // Columns must exist before any SetField call, because setting a field by a column
            // name the table lacks throws an ArgumentException.
            AddColumns(dt);

            foreach (var payment in paymentsCfdis)
            {
                // This first row of each Cfdi is filled with index 0 before the loops, so a Cfdi
                // with zero payments still yields one row carrying its header, totals and status.
                var row = dt.Rows.Add();

                AddFieldsAlwaysPresent(0, payment, row);

                AddPaymentData(0, payment, row);

                // Totals and the status block are written only here, so they appear only on the
                // first row of each Cfdi; later rows leave those columns as DBNull.
                AddPaymentTaxesSummary(payment, row);

                AddDocumentRelatedData(0, 0, payment, row);

                AddImpuestosDRTrasladosDRData(0, 0, 0, payment, row);
                AddImpuestosDRRetencionesDRData(0, 0, 0, payment, row);

                AddStatusData(payment, row);

                // Payment 0 reuses the first row, and each later payment gets a new row. Because a
                // new DataRow starts empty, AddFieldsAlwaysPresent is called again on every new
                // row so each one repeats the header and "Núm. de Pago" = j + 1.
                for (var j = 0; j < payment.ComplementoPagos.Pagos.Count; j++)
                {
                    var paym = payment.ComplementoPagos.Pagos[j];

                    if (j > 0)
                        row = dt.Rows.Add();

                    AddFieldsAlwaysPresent(j, payment, row);

                    AddPaymentData(j, payment, row);

                    AddDocumentRelatedData(0, j, payment, row);

                    AddImpuestosDRTrasladosDRData(0, 0, j, payment, row);
                    AddImpuestosDRRetencionesDRData(0, 0, j, payment, row);

                    // Related document 0 stays on the payment's row, and each later document adds
                    // a row. Payment data such as Monto is not copied onto these extra rows, only
                    // the header fields.
                    for (var k = 0; k < paym.DocumentosRelacionados.Count; k++)
                    {
                        if (k > 0)
                            row = dt.Rows.Add();

                        AddFieldsAlwaysPresent(j, payment, row);

                        AddDocumentRelatedData(k, j, payment, row);

                        AddImpuestosDRTrasladosDRData(0, k, j, payment, row);
                        AddImpuestosDRRetencionesDRData(0, k, j, payment, row);

                        // Trace for one document with 2 traslados and 1 retención. Row A already
                        // holds document 0, and the earlier calls also wrote retención 0 into the
                        // shared tax columns. At l = 0 the traslado overwrites those columns on A.
                        // At l = 1 row B gets traslado 1. The retention loop then adds row C.
                        for (var l = 0; l < paym.DocumentosRelacionados[k].ImpuestosDR.TrasladosDR.Count; l++)
                        {
                            if (l > 0)
                                row = dt.Rows.Add();

                            AddFieldsAlwaysPresent(j, payment, row);

                            // Extra tax rows get only UUID, Serie and Folio of their document, not
                            // the full AddDocumentRelatedData set, so "Núm. de Docto. Rel." and
                            // the amounts stay empty there.
                            row.SetField("Docto. Rel: UUID", payment.ComplementoPagos.Pagos[j].DocumentosRelacionados[k].IdDocumento);
                            row.SetField("Docto. Rel: Serie", payment.ComplementoPagos.Pagos[j].DocumentosRelacionados[k].Serie);
                            row.SetField("Docto. Rel: Folio", payment.ComplementoPagos.Pagos[j].DocumentosRelacionados[k].Folio);

                            AddImpuestosDRTrasladosDRData(l, k, j, payment, row);
                        }

                        for (var l = 0; l < paym.DocumentosRelacionados[k].ImpuestosDR.RetencionesDR.Count; l++)
                        {
                            // A retention needs its own row when any traslado already took the
                            // document's row. With zero traslados, retention 0 reuses the
                            // document's row, where the earlier call already wrote it, and each
                            // later one adds a row.
                            if (l > 0 || paym.DocumentosRelacionados[k].ImpuestosDR.TrasladosDR.Count > 0)
                                row = dt.Rows.Add();

                            AddFieldsAlwaysPresent(j, payment, row);

                            row.SetField("Docto. Rel: UUID", payment.ComplementoPagos.Pagos[j].DocumentosRelacionados[k].IdDocumento);
                            row.SetField("Docto. Rel: Serie", payment.ComplementoPagos.Pagos[j].DocumentosRelacionados[k].Serie);
                            row.SetField("Docto. Rel: Folio", payment.ComplementoPagos.Pagos[j].DocumentosRelacionados[k].Folio);

                            AddImpuestosDRRetencionesDRData(l, k, j, payment, row);
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Called once per Cfdi on its first row. Versión comes from the payment complement, not
        /// from the Cfdi header.
        /// </summary>
        private static void AddStatusData(Cfdi cfdi, DataRow row)
        {
            row.SetField("Estatus", cfdi.Estatus);
            row.SetField("Es Cancelable", cfdi.EsCancelable);
            row.SetField("Estatus Cancelación", cfdi.EstatusCancelacion);
            row.SetField("Validación EFOS", cfdi.ValidacionEFOS);
            row.SetField("Versión", cfdi.ComplementoPagos.Version);
        }
        /// <summary>
        /// Writes one RetencionesDR entry into the tax columns it shares with traslados, marking
        /// "Tipo" as "Retenido". Each guard returns silently, which lets Convert call it with index
        /// 0 on rows whose payment, document or retention list is empty. relatedDocumentIndex is
        /// not range-checked, so callers must pass an existing document index.
        /// </summary>
        private static void AddImpuestosDRRetencionesDRData(int taxIndex, int relatedDocumentIndex, int paymentIndex, Cfdi cfdi, DataRow row)
        {
            if (cfdi.ComplementoPagos.Pagos.Count == 0)
                return;

            if (cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados.Count == 0)
                return;

            if (cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.RetencionesDR.Count == 0)
                return;

            // Beyond the end of the list nothing is written, so a caller asking for entry 2 of a
            // one-item list leaves the row untouched rather than throwing.
            if (taxIndex >= cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.RetencionesDR.Count)
                return;

            row.SetField(
                "Impuesto",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.RetencionesDR[taxIndex].ImpuestoDR
            );
            row.SetField(
                "Tipo",
                "Retenido"
            );
            row.SetField(
                "Base",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.RetencionesDR[taxIndex].BaseDR
            );
            row.SetField(
                "Tipo Factor",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.RetencionesDR[taxIndex].TipoFactorDR
            );
            row.SetField(
                "Tasa o Cuota",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.RetencionesDR[taxIndex].TasaOCuotaDR
            );
            row.SetField(
                "Importe",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.RetencionesDR[taxIndex].ImporteDR
            );
        }
        /// <summary>
        /// Mirrors the retention writer but reads TrasladosDR and marks "Tipo" as "Trasladado".
        /// Whichever of the two runs last on a row determines the tax columns' contents.
        /// </summary>
        private static void AddImpuestosDRTrasladosDRData(int taxIndex, int relatedDocumentIndex, int paymentIndex, Cfdi cfdi, DataRow row)
        {
            if (cfdi.ComplementoPagos.Pagos.Count == 0)
                return;

            if (cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados.Count == 0)
                return;

            if (cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.TrasladosDR.Count == 0)
                return;

            if (taxIndex >= cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.TrasladosDR.Count)
                return;

            row.SetField(
                "Impuesto",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.TrasladosDR[taxIndex].ImpuestoDR
            );
            row.SetField(
                "Tipo",
                "Trasladado"
            );
            row.SetField(
                "Base",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.TrasladosDR[taxIndex].BaseDR
            );
            row.SetField(
                "Tipo Factor",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.TrasladosDR[taxIndex].TipoFactorDR
            );
            row.SetField(
                "Tasa o Cuota",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.TrasladosDR[taxIndex].TasaOCuotaDR
            );
            row.SetField(
                "Importe",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpuestosDR.TrasladosDR[taxIndex].ImporteDR
            );
        }
        /// <summary>
        /// Fills the document block for one DocumentosRelacionados entry. It returns without
        /// writing when the Cfdi has no payments, the payment has no documents or the index is past
        /// the end. paymentIndex itself is assumed valid.
        /// </summary>
        private static void AddDocumentRelatedData(int relatedDocumentIndex, int paymentIndex, Cfdi cfdi, DataRow row)
        {
            if (cfdi.ComplementoPagos.Pagos.Count == 0)
                return;

            if (cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados.Count == 0)
                return;

            if (relatedDocumentIndex >= cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados.Count)
                return;

            // Stored 1-based: document index 0 is shown as 1, index 2 as 3.
            row.SetField(
                "Núm. de Docto. Rel.",
                relatedDocumentIndex + 1
            );
            row.SetField(
                "Docto. Rel: UUID",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].IdDocumento
            );
            row.SetField(
                "Docto. Rel: Serie",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].Serie
            );
            row.SetField(
                "Docto. Rel: Folio",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].Folio
            );
            row.SetField(
                "Docto. Rel: Parcialidad",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].NumParcialidad
            );
            row.SetField(
                "Docto. Rel: Saldo Anterior",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpSaldoAnt
            );
            row.SetField(
                "Docto. Rel: Pagado",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpPagado
            );
            row.SetField(
                "Docto. Rel: Saldo Insoluto",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ImpSaldoInsoluto
            );
            row.SetField(
                "Docto. Rel: Objeto Impuesto",
                cfdi.ComplementoPagos.Pagos[paymentIndex].DocumentosRelacionados[relatedDocumentIndex].ObjetoImpDR
            );
        }
        /// <summary>
        /// Unlike the other writers it has no guards and reads ComplementoPagos.Totales directly,
        /// so it expects ComplementoPagos and Totales to be non-null.
        /// </summary>
        private static void AddPaymentTaxesSummary(Cfdi cfdi, DataRow row)
        {
            row.SetField(
                "Total Retenciones ISR",
                cfdi.ComplementoPagos.Totales.TotalRetencionesISR
            );
            row.SetField(
                "Total Retenciones IVA",
                cfdi.ComplementoPagos.Totales.TotalRetencionesIVA
            );
            row.SetField(
                "Total Retenciones IEPS",
                cfdi.ComplementoPagos.Totales.TotalRetencionesIEPS
            );
            row.SetField(
                "Total Traslados Base IVA 0%",
                cfdi.ComplementoPagos.Totales.TotalTrasladosBaseIVA0
            );
            row.SetField(
                "Total Traslados Impuesto IVA 0%",
                cfdi.ComplementoPagos.Totales.TotalTrasladosImpuestoIVA0
            );
            row.SetField(
                "Total Traslados Base IVA 8%",
                cfdi.ComplementoPagos.Totales.TotalTrasladosBaseIVA8
            );
            row.SetField(
                "Total Traslados Impuesto IVA 8%",
                cfdi.ComplementoPagos.Totales.TotalTrasladosImpuestoIVA8
            );
            row.SetField(
                "Total Traslados Base IVA 16%",
                cfdi.ComplementoPagos.Totales.TotalTrasladosBaseIVA16
            );
            row.SetField(
                "Total Traslados Impuesto IVA 16%",
                cfdi.ComplementoPagos.Totales.TotalTrasladosImpuestoIVA16
            );
            row.SetField(
                "Total Traslados Base IVA Exento",
                cfdi.ComplementoPagos.Totales.TotalTrasladosBaseIVAExento
            );
            row.SetField(
                "Monto Total Pagos",
                cfdi.ComplementoPagos.Totales.MontoTotalPagos
            );
        }
        /// <summary>
        /// Only the Pagos count is checked, so paymentIndex must be below that count whenever the
        /// list is non-empty.
        /// </summary>
        private static void AddPaymentData(int paymentIndex, Cfdi cfdi, DataRow row)
        {
            if (cfdi.ComplementoPagos.Pagos.Count == 0)
                return;

            row.SetField(
                "Monto",
                cfdi.ComplementoPagos.Pagos[paymentIndex].Monto
            );
            row.SetField(
                "Número de Operación",
                cfdi.ComplementoPagos.Pagos[paymentIndex].NumOperacion
            );
            row.SetField(
                "RFC Emisor Cta. Ord.",
                cfdi.ComplementoPagos.Pagos[paymentIndex].RfcEmisorCtaOrd
            );
            row.SetField(
                "Nom. Banco Ord. Ext.",
                cfdi.ComplementoPagos.Pagos[paymentIndex].NomBancoOrdExt
            );
            row.SetField(
                "Cta. Ordenante",
                cfdi.ComplementoPagos.Pagos[paymentIndex].CtaOrdenante
            );
            row.SetField(
                "RFC Emisor Cta. Ben.",
                cfdi.ComplementoPagos.Pagos[paymentIndex].RfcEmisorCtaBen
            );
            row.SetField(
                "Cta. Beneficiario",
                cfdi.ComplementoPagos.Pagos[paymentIndex].CtaBeneficiario
            );
            row.SetField(
                "Tipo Cad. Pago",
                cfdi.ComplementoPagos.Pagos[paymentIndex].TipoCadPago
            );
        }

        /// <summary>
        /// Called on every row Convert creates so each row can be read on its own. With zero
        /// payments it still writes the header, "Núm. de Pago" = 1 and Estatus, and skips the
        /// payment-specific columns.
        /// </summary>
        private static void AddFieldsAlwaysPresent(int paymentIndex, Cfdi cfdi, DataRow row)
        {
            row.SetField(
                "UUID",
                cfdi.UUID
            );
            row.SetField(
                "RFC Emisor",
                cfdi.Emisor.RFC
            );
            row.SetField(
                "Nombre Emisor",
                cfdi.Emisor.Nombre
            );
            row.SetField(
                "Régimen Fiscal",
                cfdi.Emisor.RegimenFiscal
            );
            row.SetField(
                "RFC Receptor",
                cfdi.Receptor.RFC
            );
            row.SetField(
                "Nombre Receptor",
                cfdi.Receptor.Nombre
            );
            row.SetField(
                "Domicilio Fiscal Receptor",
                cfdi.Receptor.DomicilioFiscalReceptor
            );
            row.SetField(
                "Régimen Fiscal Receptor",
                cfdi.Receptor.RegimenFiscalReceptor
            );
            row.SetField(
                "Uso CFDI",
                cfdi.Receptor.UsoCFDI
            );
            row.SetField(
                    "Tipo de Comprobante",
                    cfdi.Comprobante.TipoComprobante
                );
            // The "s" format gives the sortable pattern yyyy-MM-ddTHH:mm:ss without offset, stored
            // as text because the column is typed string.
            row.SetField(
                "Fecha",
                cfdi.Comprobante.Fecha.ToString("s")
            );
            row.SetField(
                "Serie",
                cfdi.Comprobante.Serie
            );
            row.SetField(
                "Folio",
                cfdi.Comprobante.Folio
            );
            // 1-based like the document number: payment index 0 is shown as 1.
            row.SetField(
                    "Núm. de Pago",
                    paymentIndex + 1
                );
            // Guards the Pagos[paymentIndex] reads below, which would otherwise throw on a Cfdi
            // with no payments.
            if (cfdi.ComplementoPagos.Pagos.Count > 0)
            {
                row.SetField(
                    "Fecha Pago",
                    cfdi.ComplementoPagos.Pagos[paymentIndex].FechaPago
                );
                row.SetField(
                    "Forma de Pago",
                    cfdi.ComplementoPagos.Pagos[paymentIndex].FormaDePagoP
                );
                row.SetField(
                    "Moneda",
                    cfdi.ComplementoPagos.Pagos[paymentIndex].MonedaP
                );
                row.SetField(
                    "Tipo Cambio",
                    cfdi.ComplementoPagos.Pagos[paymentIndex].TipoCambioP
                );
            }
            // Estatus is the only status column repeated on every row; Es Cancelable, Estatus
            // Cancelación, Validación EFOS and Versión are set only on the first row by
            // AddStatusData.
            row.SetField(
                    "Estatus",
                    cfdi.Estatus
                );
        }
        /// <summary>
        /// Column names are the keys every SetField call uses, so renaming one here requires the
        /// same change at each writer. The order of Add calls sets the column order of the output.
        /// </summary>
        private static void AddColumns(DataTable table)
        {
            table.Columns.Add("UUID", typeof(string));
            table.Columns.Add("RFC Emisor", typeof(string));
            table.Columns.Add("Nombre Emisor", typeof(string));
            table.Columns.Add("Régimen Fiscal", typeof(string));
            table.Columns.Add("RFC Receptor", typeof(string));
            table.Columns.Add("Nombre Receptor", typeof(string));
            table.Columns.Add("Domicilio Fiscal Receptor", typeof(string));
            table.Columns.Add("Régimen Fiscal Receptor", typeof(string));
            table.Columns.Add("Uso CFDI", typeof(string));
            table.Columns.Add("Tipo de Comprobante", typeof(string));
            table.Columns.Add("Fecha", typeof(string));
            table.Columns.Add("Serie", typeof(string));
            table.Columns.Add("Folio", typeof(string));

            // Counts are typed int and amounts decimal, so values written to these columns are
            // held with those types rather than as text.
            table.Columns.Add("Núm. de Pago", typeof(int));
            table.Columns.Add("Fecha Pago", typeof(string));
            table.Columns.Add("Forma de Pago", typeof(string));
            table.Columns.Add("Moneda", typeof(string));
            table.Columns.Add("Tipo Cambio", typeof(decimal));
            table.Columns.Add("Monto", typeof(decimal));
            table.Columns.Add("Número de Operación", typeof(string));
            table.Columns.Add("RFC Emisor Cta. Ord.", typeof(string));
            table.Columns.Add("Nom. Banco Ord. Ext.", typeof(string));
            table.Columns.Add("Cta. Ordenante", typeof(string));
            table.Columns.Add("RFC Emisor Cta. Ben.", typeof(string));
            table.Columns.Add("Cta. Beneficiario", typeof(string));
            table.Columns.Add("Tipo Cad. Pago", typeof(string));

            table.Columns.Add("Total Retenciones ISR", typeof(decimal));
            table.Columns.Add("Total Retenciones IVA", typeof(decimal));
            table.Columns.Add("Total Retenciones IEPS", typeof(decimal));
            table.Columns.Add("Total Traslados Base IVA 0%", typeof(decimal));
            table.Columns.Add("Total Traslados Impuesto IVA 0%", typeof(decimal));
            table.Columns.Add("Total Traslados Base IVA 8%", typeof(decimal));
            table.Columns.Add("Total Traslados Impuesto IVA 8%", typeof(decimal));
            table.Columns.Add("Total Traslados Base IVA 16%", typeof(decimal));
            table.Columns.Add("Total Traslados Impuesto IVA 16%", typeof(decimal));
            table.Columns.Add("Total Traslados Base IVA Exento", typeof(decimal));
            table.Columns.Add("Monto Total Pagos", typeof(decimal));

            table.Columns.Add("Núm. de Docto. Rel.", typeof(int));
            table.Columns.Add("Docto. Rel: UUID", typeof(string));
            table.Columns.Add("Docto. Rel: Serie", typeof(string));
            table.Columns.Add("Docto. Rel: Folio", typeof(string));
            table.Columns.Add("Docto. Rel: Parcialidad", typeof(int));
            table.Columns.Add("Docto. Rel: Saldo Anterior", typeof(decimal));
            table.Columns.Add("Docto. Rel: Pagado", typeof(decimal));
            table.Columns.Add("Docto. Rel: Saldo Insoluto", typeof(decimal));
            table.Columns.Add("Docto. Rel: Objeto Impuesto", typeof(string));

            // IMPUESTOS
            table.Columns.Add("Impuesto", typeof(string));
            // Traslado and retención lines both land in this block, and "Tipo" is what tells them
            // apart on a row.
            table.Columns.Add("Tipo", typeof(string));
            table.Columns.Add("Base", typeof(decimal));
            table.Columns.Add("Tipo Factor", typeof(string));
            table.Columns.Add("Tasa o Cuota", typeof(decimal));
            table.Columns.Add("Importe", typeof(decimal));

            // Estatus is written both by AddFieldsAlwaysPresent and by AddStatusData with the same
            // cfdi.Estatus value.
            table.Columns.Add("Estatus", typeof(string));
            table.Columns.Add("Es Cancelable", typeof(string));
            table.Columns.Add("Estatus Cancelación", typeof(string));
            table.Columns.Add("Validación EFOS", typeof(string));
            table.Columns.Add("Versión", typeof(string));
        }
    }
}
