/*
 * Flattens a list of payroll CFDIs into one DataTable with a fixed column set, spreading each CFDI
 * over as many rows as its longest detail list. Convert creates the columns through AddColums,
 * then for each CFDI counts incapacities, perceptions, deductions, other payments and the overtime
 * entries gathered from all perceptions. Row 0 of a CFDI is filled by AddFirstStaticRow with the
 * header, employee data, totals and the first entry of every list. Each later row i gets the
 * repeated identifying fields from AddConsecutiveStaticRow plus the i-th entry of each list long
 * enough to have one. Every column name passed to SetField must exist in AddColums.
 */
using System.Data;

using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi.Converters;

public class CfdiToCfdiPayrollDataTableConverter
{
    /// <summary>
    /// Returns a new table whose rows are grouped per input CFDI in input order. An empty list
    /// yields a table with columns and no rows, and a null list throws when the foreach starts.
    /// </summary>
    public static DataTable Convert(List<Cfdi> payrollCfdis)
    {
        var dataTable = new DataTable();

        AddColums(dataTable);

        foreach (var cfdi in payrollCfdis)
        {
#pragma warning disable SA1407 // Arithmetic expressions should declare precedence
            // ComplementoNomina and each of these lists are dereferenced without null checks, so
            // the models must supply empty lists rather than null.
            var incapacitiesCount = cfdi.ComplementoNomina.Incapacidades.Count;
            var perceptionsCount = cfdi.ComplementoNomina.Percepciones.ListaPercepciones.Count;
            var deductionsCount = cfdi.ComplementoNomina.Deducciones.ListaDeducciones.Count;
            var anotherPaymentsCount = cfdi.ComplementoNomina.OtrosPagos.Count;

            // Overtime entries are flattened across every perception in perception order, so the
            // i-th overtime row is not tied to the i-th perception row: with perceptions holding 2
            // and 1 overtime entries, overtime rows 0 to 2 show those three in that order.
            var extraHours = cfdi.ComplementoNomina.Percepciones.ListaPercepciones.SelectMany(p => p.HorasExtra).ToList();
            var extraHoursCount = extraHours == null ? 0 : extraHours.Count;

            // numberOfRows is the largest of the five counts. Example: 3 perceptions, 5
            // deductions, 1 incapacity, no other payments and 2 overtime entries give 5 rows; rows
            // 1-2 carry perceptions 1-2, row 1 overtime entry 1, rows 1-4 deductions 1-4, and the
            // remaining cells stay DBNull. A CFDI whose five lists are all empty gets 0 rows and
            // does not appear in the table.
            var numberOfRows = perceptionsCount > deductionsCount
                ? perceptionsCount
                : deductionsCount;

            numberOfRows = incapacitiesCount > numberOfRows
                ? incapacitiesCount
                : numberOfRows;

            numberOfRows = anotherPaymentsCount > numberOfRows
                ? anotherPaymentsCount
                : numberOfRows;

            numberOfRows = extraHoursCount > numberOfRows
                ? extraHoursCount
                : numberOfRows;

            // Rows are appended to the shared table as they are created, so each CFDI's rows stay
            // contiguous and in index order.
            for (int i = 0; i < numberOfRows; i++)
            {
                var row = dataTable.Rows.Add();

                // Index 0 is written only by AddFirstStaticRow, which also writes entry 0 of every
                // list; the per-list helpers therefore start at index 1, so no entry is written
                // twice or skipped.
                if (i == 0)
                {
                    AddFirstStaticRow(cfdi, row);
                }
                else
                {
                    // Continuation rows repeat the CFDI's UUID and employee fields, but bank,
                    // salary, paid-days and total columns stay DBNull; totals appear only on a
                    // CFDI's first row, so summing those columns over the table counts each CFDI
                    // once.
                    AddConsecutiveStaticRow(cfdi, row);

                    // Each list has its own guard, so one row can hold, say, deduction 3 while its
                    // perception columns stay empty.
                    if (i < incapacitiesCount)
                    {
                        AddIncapacidad(i, cfdi, row);
                    }

                    if (i < perceptionsCount)
                    {
                        AddPerception(i, cfdi, row);
                    }

                    if (i < extraHoursCount)
                    {
                        AddOvertime(i, extraHours, row);
                    }

                    if (i < deductionsCount)
                    {
                        AddDeduction(i, cfdi, row);
                    }

                    if (i < anotherPaymentsCount)
                    {
                        AddAnotherPayment(i, cfdi, row);
                    }
                }
            }
#pragma warning restore SA1407 // Arithmetic expressions should declare precedence
        }

        return dataTable;
    }

    /// <summary>
    /// Writes the incapacity at index into the same three columns that AddFirstStaticRow fills for
    /// index 0.
    /// </summary>
    private static void AddIncapacidad(int index, Cfdi cfdi, DataRow row)
    {
        if (index >= cfdi.ComplementoNomina.Incapacidades.Count)
        {
            return;
        }

        row.SetField("DiasIncapacidad", cfdi.ComplementoNomina.Incapacidades[index].DiasIncapacidad);
        row.SetField("TipoIncapacidad", cfdi.ComplementoNomina.Incapacidades[index].TipoIncapacidad);
        row.SetField("ImporteMonetario", cfdi.ComplementoNomina.Incapacidades[index].ImporteMonetario);
    }

    /// <summary>
    /// Writes the perception at index and derives TotalPercepcion as taxed plus exempt amount, e.g.
    /// 1000.50 gravado and 200.00 exento give 1200.50. AddFirstStaticRow writes the same six
    /// columns and sum for index 0, so a change here must be mirrored there.
    /// </summary>
    private static void AddPerception(int index, Cfdi cfdi, DataRow row)
    {
        // This check is for when there are more percepciones than deducciones. We want to iterate based on the number of percepciones
        // and for the rows that go beyond the deducciones count do not add any values.
        if (index >= cfdi.ComplementoNomina.Percepciones.ListaPercepciones.Count)
        {
            return;
        }

        row.SetField("TipoDePercepcion", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[index].TipoPercepcion);
        row.SetField("ClavePercepcion", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[index].Clave);
        row.SetField("ConceptoPercepcion", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[index].Concepto);
        row.SetField("ImporteGravado", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[index].ImporteGravado);
        row.SetField("ImporteExento", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[index].ImporteExento);
        row.SetField("TotalPercepcion",
            cfdi.ComplementoNomina.Percepciones.ListaPercepciones[index].ImporteGravado +
            cfdi.ComplementoNomina.Percepciones.ListaPercepciones[index].ImporteExento);
    }

    /// <summary>
    /// Takes the flattened overtime list built in Convert rather than the CFDI, so index counts
    /// across the overtime entries of all perceptions.
    /// </summary>
    private static void AddOvertime(int index, List<HorasExtra> extraHours, DataRow row)
    {
        if (extraHours == null)
        {
            return;
        }

        // This check is for when there are more extra hours than extra hours blocks in percepciones. We want to iterate based
        // on the number of extra hours and for the rows that go beyond the groupd count do not add any values.
        if (index >= extraHours.Count)
        {
            return;
        }

        row.SetField("DiasHorasExtra", extraHours[index].Dias);
        row.SetField("TipoHorasExtra", extraHours[index].TipoHoras);
        row.SetField("NumHorasExtra", extraHours[index].NumHorasExtra);
        row.SetField("ImportePagadoHorasExtra", extraHours[index].ImportePagado);
    }

    /// <summary>
    /// Writes the deduction at index into the four deduction columns; the section totals
    /// TotalOtrasDeducciones and TotalImpuestosRetenidos are written only on row 0.
    /// </summary>
    private static void AddDeduction(int index, Cfdi cfdi, DataRow row)
    {
        // This check is for when there are more deducciones than percepciones. We want to iterate based on the number of deductions
        // and for the rows that go beyond the percepciones count do not add any values.
        if (index >= cfdi.ComplementoNomina.Deducciones.ListaDeducciones.Count)
        {
            return;
        }

        row.SetField("TipoDeDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[index].TipoDeduccion);
        row.SetField("ClaveDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[index].Clave);
        row.SetField("ConceptoDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[index].Concepto);
        row.SetField("ImporteDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[index].Importe);
    }

    /// <summary>
    /// Writes the other payment at index; its SubsidioAlEmpleo values are not written per row but
    /// summed over all other payments on row 0.
    /// </summary>
    private static void AddAnotherPayment(int index, Cfdi cfdi, DataRow row)
    {
        // This check is for when there are more another payments. We want to iterate based on the number of another payments
        // and for the rows that go beyond count do not add any values.
        if (index >= cfdi.ComplementoNomina.OtrosPagos.Count)
        {
            return;
        }

        row.SetField("TipoOtroPago", cfdi.ComplementoNomina.OtrosPagos[index].TipoOtroPago);
        row.SetField("ClaveOtroPago", cfdi.ComplementoNomina.OtrosPagos[index].Clave);
        row.SetField("ConceptoOtroPago", cfdi.ComplementoNomina.OtrosPagos[index].Concepto);
        row.SetField("ImporteOtroPago", cfdi.ComplementoNomina.OtrosPagos[index].Importe);
    }

    /// <summary>
    /// Fills a CFDI's first row: header, issuer, receiver and contract fields, entry 0 of each
    /// detail list when that list is non-empty, and the per-CFDI totals that continuation rows
    /// leave empty. Its list blocks duplicate the per-list helpers for index 0, so column names and
    /// derived values must stay in step with them.
    /// </summary>
    private static void AddFirstStaticRow(Cfdi cfdi, DataRow row)
    {
        row.SetField("UUID", cfdi.UUID);
        row.SetField("RFCEmisor", cfdi.Emisor.RFC);
        row.SetField("CURPEmisor", cfdi.Emisor.Curp);
        row.SetField("NombreEmisor", cfdi.Emisor.Nombre);
        row.SetField("RegimenFiscal", cfdi.Emisor.RegimenFiscal);
        row.SetField("RegistroPatronal", cfdi.Emisor.RegistroPatronal);

        row.SetField("LugarExpedicion", cfdi.Comprobante.LugarExpedicion);

        row.SetField("RFCReceptor", cfdi.Receptor.RFC);
        row.SetField("CURPReceptor", cfdi.Receptor.Curp);
        row.SetField("NumeroDeSeguridadSocial", cfdi.Receptor.NumSeguridadSocial);
        row.SetField("NombreReceptor", cfdi.Receptor.Nombre);
        row.SetField("NumEmpleado", cfdi.Receptor.NumEmpleado);
        row.SetField("RegimenDeContratacion", cfdi.Receptor.TipoRegimen);
        row.SetField("TipoNomina", cfdi.ComplementoNomina.TipoNomina);
        row.SetField("CodigoPostalReceptor", cfdi.Receptor.DomicilioFiscalReceptor);
        row.SetField("ClaveEntidadFederativa", cfdi.Receptor.ClaveEntFed);

        // Fecha and FechaTimbrado are formatted with the "s" sortable pattern
        // (yyyy-MM-ddTHH:mm:ss), while the payment dates are passed through unchanged into string
        // columns.
        row.SetField("Fecha", cfdi.Comprobante.Fecha.ToString("s"));
        row.SetField("FechaInicialDePago", cfdi.ComplementoNomina.FechaInicialPago);
        row.SetField("FechaFinalDePago", cfdi.ComplementoNomina.FechaFinalPago);
        row.SetField("FechaPago", cfdi.ComplementoNomina.FechaPago);
        row.SetField("FechaTimbrado", cfdi.Comprobante.FechaTimbrado.ToString("s"));

        row.SetField("Serie", cfdi.Comprobante.Serie);
        row.SetField("Folio", cfdi.Comprobante.Folio);

        row.SetField("Departamento", cfdi.Receptor.Departamento);
        row.SetField("Puesto", cfdi.Receptor.Puesto);
        row.SetField("RiesgoDePuesto", cfdi.Receptor.RiesgoPuesto);
        row.SetField("TipoDeJornada", cfdi.Receptor.TipoJornada);
        row.SetField("TipoContrato", cfdi.Receptor.TipoContrato);
        row.SetField("Sindicalizado", cfdi.Receptor.Sindicalizado);
        row.SetField("FechaDeInicioRelacionLaboral", cfdi.Receptor.FechaInicioRelLaboral);
        row.SetField("Antiguedad", cfdi.Receptor.Antiguedad);
        row.SetField("PeriodicidadDePago", cfdi.Receptor.PeriodicidadPago);
        row.SetField("Banco", cfdi.Receptor.Banco);
        row.SetField("CuentaBancaria", cfdi.Receptor.CuentaBancaria);
        row.SetField("SalarioDiario", cfdi.Receptor.SalarioDiarioIntegrado);
        row.SetField("SalarioBase", cfdi.Receptor.SalarioBaseCotApor);
        row.SetField("NumDeDiasPagados", cfdi.ComplementoNomina.NumDiasPagados);

        // Each list block is skipped when its list is empty, leaving those columns DBNull on row
        // 0.
        if (cfdi.ComplementoNomina.Incapacidades.Count > 0)
        {
            row.SetField("DiasIncapacidad", cfdi.ComplementoNomina.Incapacidades[0].DiasIncapacidad);
            row.SetField("TipoIncapacidad", cfdi.ComplementoNomina.Incapacidades[0].TipoIncapacidad);
            row.SetField("ImporteMonetario", cfdi.ComplementoNomina.Incapacidades[0].ImporteMonetario);
        }

        if (cfdi.ComplementoNomina.Percepciones.ListaPercepciones.Count > 0)
        {
            row.SetField("TipoDePercepcion", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[0].TipoPercepcion);
            row.SetField("ClavePercepcion", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[0].Clave);
            row.SetField("ConceptoPercepcion", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[0].Concepto);
            row.SetField("ImporteGravado", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[0].ImporteGravado);
            row.SetField("ImporteExento", cfdi.ComplementoNomina.Percepciones.ListaPercepciones[0].ImporteExento);
            row.SetField("TotalPercepcion",
                cfdi.ComplementoNomina.Percepciones.ListaPercepciones[0].ImporteGravado +
                cfdi.ComplementoNomina.Percepciones.ListaPercepciones[0].ImporteExento);
        }

        // Rebuilt with the same SelectMany as in Convert, so overtime[0] is the first overtime
        // entry of the first perception that has any.
        var overtime = cfdi.ComplementoNomina.Percepciones.ListaPercepciones.SelectMany(p => p.HorasExtra).ToList();

        if (overtime != null && overtime.Count > 0)
        {
            row.SetField("DiasHorasExtra", overtime[0].Dias);
            row.SetField("TipoHorasExtra", overtime[0].TipoHoras);
            row.SetField("NumHorasExtra", overtime[0].NumHorasExtra);
            row.SetField("ImportePagadoHorasExtra", overtime[0].ImportePagado);
        }

        if (cfdi.ComplementoNomina.Deducciones.ListaDeducciones.Count > 0)
        {
            row.SetField("TipoDeDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[0].TipoDeduccion);
            row.SetField("ClaveDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[0].Clave);
            row.SetField("ConceptoDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[0].Concepto);
            row.SetField("ImporteDeduccion", cfdi.ComplementoNomina.Deducciones.ListaDeducciones[0].Importe);
        }

        // The deduction section totals are written even when ListaDeducciones is empty.
        row.SetField("TotalOtrasDeducciones", cfdi.ComplementoNomina.Deducciones.TotalOtrasDeducciones);
        row.SetField("TotalImpuestosRetenidos", cfdi.ComplementoNomina.Deducciones.TotalImpuestosRetenidos);

        if (cfdi.ComplementoNomina.OtrosPagos.Count > 0)
        {
            row.SetField("TipoOtroPago", cfdi.ComplementoNomina.OtrosPagos[0].TipoOtroPago);
            row.SetField("ClaveOtroPago", cfdi.ComplementoNomina.OtrosPagos[0].Clave);
            row.SetField("ConceptoOtroPago", cfdi.ComplementoNomina.OtrosPagos[0].Concepto);
            row.SetField("ImporteOtroPago", cfdi.ComplementoNomina.OtrosPagos[0].Importe);
        }

        // Sums SubsidioCausado over all other payments, e.g. two payments with 150.00 and 0 give
        // 150.00; with no other payments the sum is 0.
        row.SetField("SubsidioAlEmpleoCausado",
            cfdi.ComplementoNomina.OtrosPagos.Sum(op => op.SubsidioAlEmpleo.SubsidioCausado));
        row.SetField("TotalJubilacionPensionRetiro", cfdi.ComplementoNomina.Percepciones.TotalJubilacionPensionRetiro);
        row.SetField("TotalSeparacionIndemnizacion", cfdi.ComplementoNomina.Percepciones.TotalSeparacionIndemnizacion);
        row.SetField("TotalPercepciones", cfdi.ComplementoNomina.TotalPercepciones);
        row.SetField("TotalOtrosPagos", cfdi.ComplementoNomina.TotalOtrosPagos);
        row.SetField("TotalDeducciones", cfdi.ComplementoNomina.TotalDeducciones);
        // ImporteNeto comes from the voucher total, not from the totals computed here.
        row.SetField("ImporteNeto", cfdi.Comprobante.Total);
        row.SetField("Estatus", cfdi.Estatus);
    }

    /// <summary>
    /// Repeats only the fields up to PeriodicidadDePago and writes no list entries; Convert adds
    /// those afterwards through the per-list helpers.
    /// </summary>
    private static void AddConsecutiveStaticRow(Cfdi cfdi, DataRow row)
    {
        row.SetField("UUID", cfdi.UUID);
        row.SetField("RFCEmisor", cfdi.Emisor.RFC);
        row.SetField("CURPEmisor", cfdi.Emisor.Curp);
        row.SetField("NombreEmisor", cfdi.Emisor.Nombre);
        row.SetField("RegimenFiscal", cfdi.Emisor.RegimenFiscal);
        row.SetField("RegistroPatronal", cfdi.Emisor.RegistroPatronal);

        row.SetField("LugarExpedicion", cfdi.Comprobante.LugarExpedicion);

        row.SetField("RFCReceptor", cfdi.Receptor.RFC);
        row.SetField("CURPReceptor", cfdi.Receptor.Curp);
        row.SetField("NumeroDeSeguridadSocial", cfdi.Receptor.NumSeguridadSocial);
        row.SetField("NombreReceptor", cfdi.Receptor.Nombre);
        row.SetField("NumEmpleado", cfdi.Receptor.NumEmpleado);
        row.SetField("RegimenDeContratacion", cfdi.Receptor.TipoRegimen);
        row.SetField("TipoNomina", cfdi.ComplementoNomina.TipoNomina);
        row.SetField("CodigoPostalReceptor", cfdi.Receptor.DomicilioFiscalReceptor);
        row.SetField("ClaveEntidadFederativa", cfdi.Receptor.ClaveEntFed);

        row.SetField("Fecha", cfdi.Comprobante.Fecha.ToString("s"));
        row.SetField("FechaInicialDePago", cfdi.ComplementoNomina.FechaInicialPago);
        row.SetField("FechaFinalDePago", cfdi.ComplementoNomina.FechaFinalPago);
        row.SetField("FechaPago", cfdi.ComplementoNomina.FechaPago);
        row.SetField("FechaTimbrado", cfdi.Comprobante.FechaTimbrado.ToString("s"));

        row.SetField("Serie", cfdi.Comprobante.Serie);
        row.SetField("Folio", cfdi.Comprobante.Folio);

        row.SetField("Departamento", cfdi.Receptor.Departamento);
        row.SetField("Puesto", cfdi.Receptor.Puesto);
        row.SetField("RiesgoDePuesto", cfdi.Receptor.RiesgoPuesto);
        row.SetField("TipoDeJornada", cfdi.Receptor.TipoJornada);
        row.SetField("TipoContrato", cfdi.Receptor.TipoContrato);
        row.SetField("Sindicalizado", cfdi.Receptor.Sindicalizado);
        row.SetField("FechaDeInicioRelacionLaboral", cfdi.Receptor.FechaInicioRelLaboral);
        row.SetField("Antiguedad", cfdi.Receptor.Antiguedad);
        row.SetField("PeriodicidadDePago", cfdi.Receptor.PeriodicidadPago);
    }

    /// <summary>
    /// Defines the fixed column set and order of the output table; SetField with a name not added
    /// here throws. Amounts are decimal; DiasIncapacidad, DiasHorasExtra and NumHorasExtra are int;
    /// everything else, including dates, is string.
    /// </summary>
    private static void AddColums(DataTable table)
    {
        table.Columns.Add("UUID", typeof(string));
        table.Columns.Add("RFCEmisor", typeof(string));
        table.Columns.Add("CURPEmisor", typeof(string));
        table.Columns.Add("NombreEmisor", typeof(string));
        table.Columns.Add("RegimenFiscal", typeof(string));
        table.Columns.Add("RegistroPatronal", typeof(string));

        table.Columns.Add("LugarExpedicion", typeof(string));

        table.Columns.Add("RFCReceptor", typeof(string));
        table.Columns.Add("CURPReceptor", typeof(string));
        table.Columns.Add("NumeroDeSeguridadSocial", typeof(string));
        table.Columns.Add("NombreReceptor", typeof(string));
        table.Columns.Add("NumEmpleado", typeof(string));
        table.Columns.Add("RegimenDeContratacion", typeof(string));
        table.Columns.Add("TipoNomina", typeof(string));
        table.Columns.Add("CodigoPostalReceptor", typeof(string));
        table.Columns.Add("ClaveEntidadFederativa", typeof(string));

        table.Columns.Add("Fecha", typeof(string));
        table.Columns.Add("FechaInicialDePago", typeof(string));
        table.Columns.Add("FechaFinalDePago", typeof(string));
        table.Columns.Add("FechaPago", typeof(string));
        table.Columns.Add("FechaTimbrado", typeof(string));

        table.Columns.Add("Serie", typeof(string));
        table.Columns.Add("Folio", typeof(string));

        table.Columns.Add("Departamento", typeof(string));
        table.Columns.Add("Puesto", typeof(string));
        table.Columns.Add("RiesgoDePuesto", typeof(string));
        table.Columns.Add("TipoDeJornada", typeof(string));
        table.Columns.Add("TipoContrato", typeof(string));
        table.Columns.Add("Sindicalizado", typeof(string));
        table.Columns.Add("FechaDeInicioRelacionLaboral", typeof(string));
        table.Columns.Add("Antiguedad", typeof(string));
        table.Columns.Add("PeriodicidadDePago", typeof(string));
        table.Columns.Add("Banco", typeof(string));
        table.Columns.Add("CuentaBancaria", typeof(string));
        // SalarioDiario is filled from SalarioDiarioIntegrado and SalarioBase from
        // SalarioBaseCotApor, both only on each CFDI's first row.
        table.Columns.Add("SalarioDiario", typeof(decimal));
        table.Columns.Add("SalarioBase", typeof(decimal));
        table.Columns.Add("NumDeDiasPagados", typeof(decimal));

        table.Columns.Add("DiasIncapacidad", typeof(int));
        table.Columns.Add("TipoIncapacidad", typeof(string));
        table.Columns.Add("ImporteMonetario", typeof(decimal));

        table.Columns.Add("TipoDePercepcion", typeof(string));
        table.Columns.Add("ClavePercepcion", typeof(string));
        table.Columns.Add("ConceptoPercepcion", typeof(string));
        table.Columns.Add("ImporteGravado", typeof(decimal));
        table.Columns.Add("ImporteExento", typeof(decimal));
        table.Columns.Add("TotalPercepcion", typeof(decimal));
        table.Columns.Add("DiasHorasExtra", typeof(int));
        table.Columns.Add("TipoHorasExtra", typeof(string));
        table.Columns.Add("NumHorasExtra", typeof(int));
        table.Columns.Add("ImportePagadoHorasExtra", typeof(decimal));

        table.Columns.Add("TipoDeDeduccion", typeof(string));
        table.Columns.Add("ClaveDeduccion", typeof(string));
        table.Columns.Add("ConceptoDeduccion", typeof(string));
        table.Columns.Add("ImporteDeduccion", typeof(decimal));

        table.Columns.Add("TotalOtrasDeducciones", typeof(decimal));
        table.Columns.Add("TotalImpuestosRetenidos", typeof(decimal));

        table.Columns.Add("TipoOtroPago", typeof(string));
        table.Columns.Add("ClaveOtroPago", typeof(string));
        table.Columns.Add("ConceptoOtroPago", typeof(string));
        table.Columns.Add("ImporteOtroPago", typeof(decimal));
        table.Columns.Add("SubsidioAlEmpleoCausado", typeof(decimal));

        table.Columns.Add("TotalJubilacionPensionRetiro", typeof(decimal));
        table.Columns.Add("TotalSeparacionIndemnizacion", typeof(decimal));

        table.Columns.Add("TotalPercepciones", typeof(decimal));
        table.Columns.Add("TotalDeducciones", typeof(decimal));
        table.Columns.Add("TotalOtrosPagos", typeof(decimal));

        table.Columns.Add("ImporteNeto", typeof(decimal));
        table.Columns.Add("Estatus", typeof(string));
    }
}
