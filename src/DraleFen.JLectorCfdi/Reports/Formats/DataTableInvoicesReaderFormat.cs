/*
 * Reshapes a DataTable of invoice rows for a report in two stages. An optional rounding pass works
 * on the tax and total columns. ApplyFormat then renames columns from property-style names to
 * Spanish display headers and drops the tax columns whose values add up to zero. All steps share
 * the same Table and look columns up by name, so order matters: RoundColumns finds columns only
 * under their original names and must run before ApplyFormat, while the zero check finds them only
 * under the renamed headers. Columns that cannot be rounded are recorded as messages in Exceptions
 * rather than stopping the run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi.Reports.Formats;

public class DataTableInvoicesReaderFormat : ICfdiFormat
{
    /// <summary>
    /// Maps each original column name to its display header; built once per instance in the
    /// constructor and only read by ChangeColumnsName.
    /// </summary>
    private readonly Dictionary<string, string> _columnsNamesDictionary;

    /// <summary>
    /// Keeps a reference to the given table, so every later step edits the caller's DataTable in
    /// place.
    /// </summary>
    public DataTableInvoicesReaderFormat(DataTable dataTable)
    {
        Table = dataTable;
        _columnsNamesDictionary = GetColumnsNamesDictionary();
    }

    /// <summary>
    /// Working table read and changed by every step; if it is replaced after construction, later
    /// steps act on the new table.
    /// </summary>
    public DataTable Table { get; set; }

    /// <summary>
    /// Holds one message per column that RoundColumnValue could not round; nothing here clears it,
    /// so messages from repeated calls accumulate.
    /// </summary>
    public List<string> Exceptions { get; private set; } = new List<string>();

    /// <summary>
    /// Renames first and removes zero-sum columns second, because RemoveColumnsZero looks columns
    /// up by their display headers; returns the same instance, so Table and Exceptions stay
    /// reachable through ICfdiFormat.
    /// </summary>
    public ICfdiFormat ApplyFormat()
    {
        ChangeColumnsName();
        RemoveColumnsZero();
        return this;
    }

    /// <summary>
    /// Rounds each listed money column in every row by its original name, so it only finds them
    /// before ApplyFormat renames them; after a rename each lookup fails and only adds a message.
    /// With 2 decimals and the default AwayFromZero, 2.345 becomes 2.35, where ToEven would give
    /// 2.34.
    /// </summary>
    public void RoundColumns(int decimals, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
    {
        RoundColumnValue("BaseIEPS0", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS03", decimals, midpointRounding);
        RoundColumnValue("IEPS03", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS06", decimals, midpointRounding);
        RoundColumnValue("IEPS06", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS07", decimals, midpointRounding);
        RoundColumnValue("IEPS07", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS08", decimals, midpointRounding);
        RoundColumnValue("IEPS08", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS09", decimals, midpointRounding);
        RoundColumnValue("IEPS09", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS25", decimals, midpointRounding);
        RoundColumnValue("IEPS25", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS265", decimals, midpointRounding);
        RoundColumnValue("IEPS265", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS30", decimals, midpointRounding);
        RoundColumnValue("IEPS30", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS304", decimals, midpointRounding);
        RoundColumnValue("IEPS304", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS50", decimals, midpointRounding);
        RoundColumnValue("IEPS50", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS53", decimals, midpointRounding);
        RoundColumnValue("IEPS53", decimals, midpointRounding);
        RoundColumnValue("BaseIEPS160", decimals, midpointRounding);
        RoundColumnValue("IEPS160", decimals, midpointRounding);
        RoundColumnValue("BaseIVA0", decimals, midpointRounding);
        RoundColumnValue("BaseIVA0cont", decimals, midpointRounding);
        RoundColumnValue("BaseIVA8", decimals, midpointRounding);
        RoundColumnValue("IVA8", decimals, midpointRounding);
        RoundColumnValue("BaseIVA16", decimals, midpointRounding);
        RoundColumnValue("IVA16", decimals, midpointRounding);
        RoundColumnValue("ExentoDeIVA", decimals, midpointRounding);
        RoundColumnValue("RetencionISR", decimals, midpointRounding);
        RoundColumnValue("RetencionIVA", decimals, midpointRounding);
        RoundColumnValue("Total", decimals, midpointRounding);
    }

    /// <summary>
    /// Renames every column named in the mapping; names with no matching column are skipped, so a
    /// table holding only some of these columns is handled.
    /// </summary>
    public void ChangeColumnsName()
    {
        foreach (var column in _columnsNamesDictionary)
        {
            ChangeColumnName(column.Key, column.Value);
        }
    }

    /// <summary>
    /// Drops each listed tax column whose values sum to zero, looking them up by display header, so
    /// it depends on ChangeColumnsName having run first; Total is not in this list and is always
    /// kept.
    /// </summary>
    public void RemoveColumnsZero()
    {
        RemoveColumnZero("Base IEPS 0%");
        RemoveColumnZero("Base IEPS 3%");
        RemoveColumnZero("Base IEPS 6%");
        RemoveColumnZero("Base IEPS 7%");
        RemoveColumnZero("Base IEPS 8%");
        RemoveColumnZero("Base IEPS 9%");
        RemoveColumnZero("Base IEPS 25%");
        RemoveColumnZero("Base IEPS 26.5%");
        RemoveColumnZero("Base IEPS 30%");
        RemoveColumnZero("Base IEPS 30.4%");
        RemoveColumnZero("Base IEPS 50%");
        RemoveColumnZero("Base IEPS 53%");
        RemoveColumnZero("Base IEPS 160%");
        RemoveColumnZero("IEPS 3%");
        RemoveColumnZero("IEPS 6%");
        RemoveColumnZero("IEPS 7%");
        RemoveColumnZero("IEPS 8%");
        RemoveColumnZero("IEPS 9%");
        RemoveColumnZero("IEPS 25%");
        RemoveColumnZero("IEPS 26.5%");
        RemoveColumnZero("IEPS 30%");
        RemoveColumnZero("IEPS 30.4%");
        RemoveColumnZero("IEPS 50%");
        RemoveColumnZero("IEPS 53%");
        RemoveColumnZero("IEPS 160%");
        RemoveColumnZero("Base IVA 0%");
        RemoveColumnZero("Base IVA 0% Contable");
        RemoveColumnZero("Base IVA 8%");
        RemoveColumnZero("IVA 8%");
        RemoveColumnZero("Base IVA 16%");
        RemoveColumnZero("IVA 16%");
        RemoveColumnZero("Exento de IVA");
        RemoveColumnZero("Retención ISR");
        RemoveColumnZero("Retención IVA");
    }

    /// <summary>
    /// Replaces each row's value with its rounded decimal. The first ArgumentException, such as one
    /// raised by a column name the table lacks, ends the loop after the rows already done and
    /// records one message. An empty table has no rows, so nothing is read and no message is added
    /// even for an absent column. Only ArgumentException is caught; any other exception from
    /// reading the value reaches the caller.
    /// </summary>
    private void RoundColumnValue(string columnName, int decimals,
        MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
    {
        try
        {
            foreach (DataRow row in Table.Rows)
            {
                // Reads the stored value as decimal, rounds it, and writes the result back into
                // the same column of the same row.
                row.SetField(columnName, Math.Round(row.Field<decimal>(columnName), decimals, midpointRounding));
            }
        }
        catch (ArgumentException)
        {
            Exceptions.Add("Column \"" + columnName + "\" cannot be rounded.");
        }
    }

    /// <summary>
    /// Returns a fresh mapping from property-style names to Spanish headers; keys must stay unique,
    /// since a duplicate key in a collection initializer throws when the dictionary is built, and
    /// the headers here are the names RemoveColumnsZero later looks for.
    /// </summary>
    private static Dictionary<string, string> GetColumnsNamesDictionary() => new Dictionary<string, string>
        {
            { "RFCEmisor", "RFC Emisor" },
            { "NombreEmisor", "Nombre Emisor" },
            { "RegimenFiscal", "Régimen Fiscal Emisor" },
            { "RFCReceptor", "RFC Receptor" },
            { "NombreReceptor", "Nombre Receptor" },
            { "DomicilioFiscalReceptor", "Domicilio Fiscal Receptor" },
            { "ResidenciaFiscal", "Residencia Fiscal" },
            { "NumRegIdTrib", "Número de Registro de Identidad Fiscal" },
            { "RegimenFiscalReceptor", "Régimen Fiscal Receptor" },
            { "UsoCFDI", "Uso CFDI" },
            { "TipoDeComprobante", "Tipo de Comprobante" },
            { "ConceptosDespacho", "Conceptos Despacho" },
            { "BaseIEPS0", "Base IEPS 0%" },
            { "BaseIEPS03", "Base IEPS 3%" },
            { "IEPS03", "IEPS 3%" },
            { "BaseIEPS06", "Base IEPS 6%" },
            { "IEPS06", "IEPS 6%" },
            { "BaseIEPS07", "Base IEPS 7%" },
            { "IEPS07", "IEPS 7%" },
            { "BaseIEPS08", "Base IEPS 8%" },
            { "IEPS08", "IEPS 8%" },
            { "BaseIEPS09", "Base IEPS 9%" },
            { "IEPS09", "IEPS 9%" },
            { "BaseIEPS25", "Base IEPS 25%" },
            { "IEPS25", "IEPS 25%" },
            { "BaseIEPS265", "Base IEPS 26.5%" },
            { "IEPS265", "IEPS 26.5%" },
            { "BaseIEPS30", "Base IEPS 30%" },
            { "IEPS30", "IEPS 30%" },
            { "BaseIEPS304", "Base IEPS 30.4%" },
            { "IEPS304", "IEPS 30.4%" },
            { "BaseIEPS50", "Base IEPS 50%" },
            { "IEPS50", "IEPS 50%" },
            { "BaseIEPS53", "Base IEPS 53%" },
            { "IEPS53", "IEPS 53%" },
            { "BaseIEPS160", "Base IEPS 160%" },
            { "IEPS160", "IEPS 160%" },
            { "BaseIVA0", "Base IVA 0%" },
            { "BaseIVA0cont", "Base IVA 0% Contable" },
            { "BaseIVA8", "Base IVA 8%" },
            { "IVA8", "IVA 8%" },
            { "BaseIVA16", "Base IVA 16%" },
            { "IVA16", "IVA 16%" },
            { "ExentoDeIVA", "Exento de IVA" },
            { "RetencionISR", "Retención ISR" },
            { "RetencionIVA", "Retención IVA" },
            { "EsCancelable", "Es Cancelable" },
            { "EstatusCancelacion", "Estatus Cancelación" },
            { "ValidacionEFOS", "Validación EFOS" },
            { "ComprobacionDelTotal", "Comprobación" },
            { "FormaDePago", "Forma de Pago" },
            { "MetodoDePago", "Método de Pago" },
            { "TipoDeCambio", "Tipo de Cambio" },
            { "TipoDeRelacion", "Tipo de Relación" },
            { "UUIDRelacionado", "UUID Relacionado" },
            { "FechaDePagoComplemento", "Fecha de Pago Complemento" },
            { "FormaDePagoComplemento", "Forma de Pago Complemento" },
            { "MonedaPagoComplemento", "Moneda de Pago Complemento" },
            { "MontoPagoComplemento", "Monto de Pago Complemento" },
            { "DocumentosRelacionados", "Documentos Relacionados" },
            { "DetallePagos", "Detalle Pagos" },
            { "InformacionGlobalPeriodicidad", "Información Global: Periodicidad" },
            { "InformacionGlobalMeses", "Información Global: Meses" },
            { "InformacionGlobalAño", "Información Global: Año" },
            { "FechaTimbrado", "Fecha Timbrado" },
            { "FechaInicialPago", "Fecha Inicial de Pago" },
            { "FechaFinalPago", "Fecha Final de Pago" },
            { "FechaPago", "Fecha de Pago Nómina" },
            { "IsrRetenido", "ISR Retenido" },
        };

    /// <summary>
    /// The string indexer of DataColumnCollection returns null for an unknown name, so a missing
    /// column is left alone instead of failing.
    /// </summary>
    private void ChangeColumnName(string originalName, string newName)
    {
        var column = Table.Columns[originalName];

        if (column != null)
        {
            column.ColumnName = newName;
        }
    }

    private void RemoveColumnZero(string columnName)
    {
        // Adds the column across all rows as decimals; values that cancel, such as 5 and -5, also
        // total 0.
        decimal Sum() => Table.AsEnumerable().Sum(c => c.Field<decimal>(columnName));
        // A zero total drops the column; a table with no rows also sums to 0.
        if (Sum() == 0) RemoveColumn(columnName);
    }

    private void RemoveColumn(string columnName)
    {
        // Finds the column's position by name and removes it from the table by that index.
        Table.Columns.RemoveAt(Table.Columns.IndexOf(columnName));
    }
}
