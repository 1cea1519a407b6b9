/*
 * Holds one flattened payroll CFDI row: issuer and receiver identifiers, employment data, period
 * dates, salary and day figures, one percepción, deducción and otro-pago description with amounts,
 * the totals, the net amount and the status. Unlike CfdiModel it uses plain auto-properties and no
 * base class, so an assignment runs no extra logic. Strings default to empty and decimals to zero,
 * and no property is computed from another.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class CfdiNominaModel
    {
        public string UUID { get; set; } = string.Empty;
        public string RFCEmisor { get; set; } = string.Empty;
        public string CURPEmisor { get; set; } = string.Empty;
        public string NombreEmisor { get; set; } = string.Empty;
        public string RegimenFiscal { get; set; } = string.Empty;
        public string RegistroPatronal { get; set; } = string.Empty;
        public string LugarExpedicion { get; set; } = string.Empty;
        public string RFCReceptor { get; set; } = string.Empty;
        public string CURPReceptor { get; set; } = string.Empty;
        public string NumeroDeSeguridadSocial { get; set; } = string.Empty;
        public string NombreReceptor { get; set; } = string.Empty;
        public string NumEmpleado { get; set; } = string.Empty;
        public string RegimenDeContratacion { get; set; } = string.Empty;
        public string TipoNomina { get; set; } = string.Empty;
        public string CodigoPostalReceptor { get; set; } = string.Empty;
        public string ClaveEntidadFederativa { get; set; } = string.Empty;
        /// <summary>
        /// Dates and Antiguedad are plain strings, so no parsing or range check happens here.
        /// </summary>
        public string Fecha { get; set; } = string.Empty;
        public string FechaInicialDePago { get; set; } = string.Empty;
        public string FechaFinalDePago { get; set; } = string.Empty;
        public string FechaPago { get; set; } = string.Empty;
        public string FechaTimbrado { get; set; } = string.Empty;
        public string Serie { get; set; } = string.Empty;
        public string Folio { get; set; } = string.Empty;
        public string Departamento { get; set; } = string.Empty;
        public string Puesto { get; set; } = string.Empty;
        public string RiesgoDePuesto { get; set; } = string.Empty;
        public string TipoDeJornada { get; set; } = string.Empty;
        public string TipoContrato { get; set; } = string.Empty;
        public string Sindicalizado { get; set; } = string.Empty;
        public string FechaDeInicioRelacionLaboral { get; set; } = string.Empty;
        public string Antiguedad { get; set; } = string.Empty;
        public string PeriodicidadDePago { get; set; } = string.Empty;
        public decimal SalarioDiario { get; set; }
        public decimal SalarioBase { get; set; }
        public decimal NumDeDiasPagados { get; set; }
        public decimal ImporteGravado { get; set; }
        public decimal ImporteExento { get; set; }
        /// <summary>
        /// TotalPercepcion and the later TotalPercepciones are separate properties; setting one
        /// does not change the other.
        /// </summary>
        public decimal TotalPercepcion { get; set; }
        public decimal ImporteDeduccion { get; set; }
        public decimal ImporteOtroPago { get; set; }
        /// <summary>
        /// Type, key and concept exist once for each kind, so a row can describe only one
        /// percepción, one deducción and one otro pago.
        /// </summary>
        public string TipoDePercepcion {get; set; } = string.Empty;
        public string ClavePercepcion {get; set; } = string.Empty;
        public string ConceptoPercepcion { get; set; } = string.Empty;
        public string TipoDeDeduccion { get; set; } = string.Empty;
        public string ClaveDeduccion { get; set; } = string.Empty;
        public string ConceptoDeduccion { get; set; } = string.Empty;
        public string TipoOtroPago { get; set; } = string.Empty;
        public string ClaveOtroPago { get; set; } = string.Empty;
        public string ConceptoOtroPago { get; set; } = string.Empty;
        public decimal TotalPercepciones { get; set; }
        public decimal TotalOtrosPagos { get; set; }
        public decimal TotalDeducciones { get; set; }
        /// <summary>
        /// Stored, not derived: setting TotalPercepciones to 1000, TotalOtrosPagos to 50 and
        /// TotalDeducciones to 200 leaves ImporteNeto at 0 until it is assigned.
        /// </summary>
        public decimal ImporteNeto { get; set; }
        public string Estatus { get; set; } = string.Empty;
    }
}
