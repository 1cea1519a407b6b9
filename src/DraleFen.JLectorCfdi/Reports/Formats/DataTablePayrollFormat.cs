/*
 * Renames the columns of a payroll DataTable from compact source names to readable Spanish
 * headings with spaces and accents. The constructor stores the table and builds the name map once.
 * ChangeColumnsName then walks the map and renames each column the table has. It skips names the
 * table lacks, so tables holding any subset of the columns work. The table is changed in place and
 * nothing is returned.
 */
using System.Collections.Generic;
using System.Data;

namespace DraleFen.JLectorCfdi.Reports.Formats
{
    public class DataTablePayrollFormat
    {
        /// <summary>
        /// Held by reference, so renames show up in the caller's table.
        /// </summary>
        readonly DataTable _table;
        /// <summary>
        /// Keys are source column names and values are the headings they become.
        /// </summary>
        readonly Dictionary<string, string> _columnsNamesDictionary;

        
        /// <summary>
        /// The table is not checked here; a null table fails only when ChangeColumnsName reads its
        /// columns.
        /// </summary>
        public DataTablePayrollFormat(DataTable table)
        {
            _table = table;
            _columnsNamesDictionary = GetColumnsNamesDictionary();
        }


        /// <summary>
        /// A second call is harmless: "RFCEmisor" is already "RFC Emisor", so the lookup misses and
        /// it is skipped, while identity entries such as "Fecha" just rename to themselves.
        /// </summary>
        public void ChangeColumnsName()
        {
            foreach (var item in _columnsNamesDictionary)
            {
                ChangeColumnName(item.Key, item.Value);
            }
        }


        void ChangeColumnName(string originalName, string newName)
        {
            // The string indexer returns null rather than throwing when no column has this name.
            var column = _table.Columns[originalName];

            if (column != null)
            {
                // DataColumnCollection throws DuplicateNameException if another column already
                // uses the new name.
                column.ColumnName = newName;
            }
        }


        /// <summary>
        /// A new map is built on each call. Some entries, such as "Fecha", "Serie", "Folio" and
        /// "Puesto", map to the same text and leave those columns as they are.
        /// </summary>
        static Dictionary<string, string> GetColumnsNamesDictionary()
        {
            return new Dictionary<string, string>
            {
                { "RFCEmisor", "RFC Emisor" },
                { "CURPEmisor", "CURP Emisor" },
                { "NombreEmisor", "Nombre Emisor" },
                { "RegimenFiscal", "Régimen Fiscal Emisor" },
                { "RegistroPatronal", "Registro Patronal" },
                { "LugarExpedicion", "Lugar de Expedición" },
                { "RFCReceptor", "RFC Receptor" },
                { "CURPReceptor", "CURP Receptor" },
                { "NumeroDeSeguridadSocial", "Número de Seguridad Social" },
                { "NombreReceptor", "Nombre Receptor" },
                { "NumEmpleado", "Núm. Empleado" },
                { "RegimenDeContratacion", "Régimen de Contratación" },
                { "TipoNomina", "Tipo Nómina" },
                { "CodigoPostalReceptor", "Código Postal Receptor" },
                { "ClaveEntidadFederativa", "Clave Entidad Federativa" },
                { "Fecha", "Fecha" },
                { "FechaInicialDePago", "Fecha Inicial de Pago" },
                { "FechaFinalDePago", "Fecha Final de Pago" },
                { "FechaPago", "Fecha Pago" },
                { "FechaTimbrado", "Fecha Timbrado" },
                { "Serie", "Serie" },
                { "Folio", "Folio" },
                { "Departamento", "Departamento" },
                { "Puesto", "Puesto" },
                { "RiesgoDePuesto", "Riesgo de Puesto" },
                { "TipoDeJornada", "Tipo de Jornada" },
                { "TipoContrato", "Tipo Contrato" },
                { "Sindicalizado", "Sindicalizado" },
                { "FechaDeInicioRelacionLaboral", "Fecha de Inicio de Relación Laboral" },
                { "Antiguedad", "Antigüedad" },
                { "PeriodicidadDePago", "Periodicidad de Pago" },
                { "CuentaBancaria", "Cuenta Bancaria" },
                { "SalarioDiario", "Salario Diario" },
                { "SalarioBase", "Salario Base" },
                { "NumDeDiasPagados", "Núm. de Días Pagados" },
                { "DiasIncapacidad", "Días de Incapacidad" },
                { "TipoIncapacidad", "Tipo de Incapacidad" },
                { "ImporteMonetario", "Importe Monetario" },
                { "TipoDePercepcion", "Tipo de Percepción" },
                { "ClavePercepcion", "Clave de Percepción" },
                { "ConceptoPercepcion", "Concepto de Percepción" },
                { "ImporteGravado", "Importe Gravado" },
                { "ImporteExento", "Importe Exento" },
                { "TotalPercepcion", "Total de Percepción" },
                { "DiasHorasExtra", "Días Horas Extra" },
                { "TipoHorasExtra", "Tipo de Horas Extra" },
                { "NumHorasExtra", "Núm. de Horas Extra" },
                { "ImportePagadoHorasExtra", "Importe Pagado de Horas Extra" },
                { "TipoDeDeduccion", "Tipo de Deducción" },
                { "ClaveDeduccion", "Clave de Deducción" },
                { "ConceptoDeduccion", "Concepto de Deducción" },
                { "ImporteDeduccion", "Importe Deducción" },
                { "TotalOtrasDeducciones", "Total de Otras Deducciones" },
                { "TotalImpuestosRetenidos", "Total de Impuestos Retenidos" },
                { "TipoOtroPago", "Tipo de Otro Pago" },
                { "ClaveOtroPago", "Clave de Otro Pago" },
                { "ConceptoOtroPago", "Concepto de Otro Pago" },
                { "ImporteOtroPago", "Importe Otro Pago" },
                { "SubsidioAlEmpleoCausado", "Subsidio al Empleo Causado" },
                { "TotalJubilacionPensionRetiro", "Total de Jubilación Pensión Retiro" },
                { "TotalSeparacionIndemnizacion", "Total de Separación Indemnización" },
                { "TotalPercepciones", "Total de Percepciones" },
                { "TotalDeducciones", "Total de Deducciones" },
                { "TotalOtrosPagos", "Total de Otros Pagos" },
                { "ImporteNeto", "Importe Neto" }
            };
        }
    }
}
