/*
 * Flattens one CFDI into a single row of text and decimal values: parties, dates, series and
 * folio, IEPS and IVA bases and amounts by rate, withholdings, totals, status checks,
 * payment-complement data, global-invoice data and an error text. Each property keeps its value in
 * a private field and assigns it through the inherited SetPropertyValue, passing the field by ref,
 * so whatever BaseModel does on assignment applies to every property. The class only holds values:
 * nothing here parses, validates or derives one property from another, so whoever fills it must
 * keep totals and bases consistent.
 */
using System.Runtime.CompilerServices;

namespace DraleFen.JLectorCfdi.Models
{
    /// <summary>
    /// A new property needs a private field and a setter that calls SetPropertyValue(ref field,
    /// value); writing to the field directly would bypass whatever handling BaseModel attaches to
    /// assignment.
    /// </summary>
    public class CfdiModel : BaseModel
    {
        /// <summary>
        /// String fields start as string.Empty, so a row for a CFDI without, for example, a Serie
        /// shows an empty string rather than null; the last two fields of this block are the
        /// exceptions.
        /// </summary>
        private string _uUID = string.Empty;
        private string _rFCEmisor = string.Empty;
        private string _nombreEmisor = string.Empty;
        private string _regimenFiscal = string.Empty;
        private string _rFCReceptor = string.Empty;
        private string _nombreReceptor = string.Empty;
        private string _domicilioFiscalReceptor = string.Empty;
        private string _regimenFiscalReceptor = string.Empty;
        private string _usoCFDI = string.Empty;
        private string _tipoDeComprobante = string.Empty;
        private string _fecha = string.Empty;
        private string _serie = string.Empty;
        private string _folio = string.Empty;
        private string _conceptos = string.Empty;
        private string _conceptosDespacho = string.Empty;
        /// <summary>
        /// Decimal fields start at 0m, so an amount that was never assigned cannot be told apart
        /// from one that was really zero.
        /// </summary>
        private decimal _importe;
        private decimal _descuento;
        private decimal _subtotal;
        /// <summary>
        /// BaseIEPS0 has only a base and no amount field, unlike every other IEPS bucket below,
        /// each of which pairs a _baseIEPS field with an _iEPS field of the same suffix.
        /// </summary>
        private decimal _baseIEPS0;
        private decimal _baseIEPS03;
        private decimal _iEPS03;
        private decimal _baseIEPS06;
        private decimal _iEPS06;
        private decimal _baseIEPS07;
        private decimal _iEPS07;
        private decimal _baseIEPS08;
        private decimal _iEPS08;
        private decimal _baseIEPS09;
        private decimal _iEPS09;
        private decimal _baseIEPS25;
        private decimal _iEPS25;
        private decimal _baseIEPS265;
        private decimal _iEPS265;
        private decimal _baseIEPS30;
        private decimal _iEPS30;
        private decimal _baseIEPS304;
        private decimal _iEPS304;
        private decimal _baseIEPS50;
        private decimal _iEPS50;
        private decimal _baseIEPS53;
        private decimal _iEPS53;
        private decimal _baseIEPS160;
        private decimal _iEPS160;
        /// <summary>
        /// The IVA block has two bases without amount fields (_baseIVA0 and _baseIVA0cont), two
        /// base-and-amount pairs with suffixes 8 and 16, and a separate exempt amount.
        /// </summary>
        private decimal _baseIVA0;
        private decimal _baseIVA0cont;
        private decimal _baseIVA8;
        private decimal _iVA8;
        private decimal _baseIVA16;
        private decimal _iVA16;
        private decimal _exentoDeIVA;
        private decimal _retencionISR;
        private decimal _retencionIVA;
        /// <summary>
        /// Total is stored as given and no setter recomputes it: setting BaseIVA16 to 100 and IVA16
        /// to 16 leaves Total at its previous value, 0 by default.
        /// </summary>
        private decimal _total;
        private string _estatus = string.Empty;
        private string _esCancelable = string.Empty;
        private string _estatusCancelacion = string.Empty;
        private string _validacionEFOS = string.Empty;
        /// <summary>
        /// Kept apart from _total; this class never compares the two.
        /// </summary>
        private decimal _comprobacionDelTotal;
        private string _formaDePago = string.Empty;
        private string _metodoDePago = string.Empty;
        private string _version = string.Empty;
        private string _moneda = string.Empty;
        /// <summary>
        /// TipoDeCambio reads 0 until assigned; this class gives it no other default.
        /// </summary>
        private decimal _tipoDeCambio;
        private string _tipoDeRelacion = string.Empty;
        private string _uUIDRelacionado = string.Empty;
        private string _fechaDePagoComplemento = string.Empty;
        private string _formaDePagoComplemento = string.Empty;
        private string _monedaPagoComplemento = string.Empty;
        private decimal _montoPagoComplemento;
        /// <summary>
        /// Backs the DocumentosRelacionados property; the field name is singular while the property
        /// name is plural.
        /// </summary>
        private string _documentoRelacionado = string.Empty;
        private string _detallePagos = string.Empty;
        private string _informacionGlobalPeriodicidad = string.Empty;
        private string _informacionGlobalMeses = string.Empty;
        private string _informacionGlobalAño = string.Empty;
        private string _errores = string.Empty;
        private string _fechaTimbrado = string.Empty;
        private string _fechaInicialPago = string.Empty;
        private string _fechaFinalPago = string.Empty;
        private string _fechaPago = string.Empty;
        private decimal _isrRetenido;
        /// <summary>
        /// _residenciaFiscal and _numRegIdTrib have no initializer, so ResidenciaFiscal and
        /// NumRegIdTrib return null, not an empty string, until something assigns them.
        /// </summary>
        private string _residenciaFiscal;
        private string _numRegIdTrib;

        public string UUID {
            get => _uUID;
            set => SetPropertyValue(ref _uUID, value);
        }
        public string RFCEmisor {
            get => _rFCEmisor;
            set => SetPropertyValue(ref _rFCEmisor, value);
        }
        public string NombreEmisor {
            get => _nombreEmisor;
            set => SetPropertyValue(ref _nombreEmisor, value);
        }
        public string RegimenFiscal {
            get => _regimenFiscal;
            set => SetPropertyValue(ref _regimenFiscal, value);
        }
        public string RFCReceptor {
            get => _rFCReceptor;
            set => SetPropertyValue(ref _rFCReceptor, value);
        }
        public string NombreReceptor {
            get => _nombreReceptor;
            set => SetPropertyValue(ref _nombreReceptor, value);
        }
        public string DomicilioFiscalReceptor {
            get => _domicilioFiscalReceptor;
            set => SetPropertyValue(ref _domicilioFiscalReceptor, value);
        }
        /// <summary>
        /// Can return null until assigned, unlike the neighbouring string properties, so string
        /// operations on it need a null check.
        /// </summary>
        public string ResidenciaFiscal {
            get => _residenciaFiscal;
            set => SetPropertyValue(ref _residenciaFiscal, value);
        }
        public string NumRegIdTrib {
            get => _numRegIdTrib;
            set => SetPropertyValue(ref _numRegIdTrib, value);
        }
        public string RegimenFiscalReceptor {
            get => _regimenFiscalReceptor;
            set => SetPropertyValue(ref _regimenFiscalReceptor, value);
        }
        public string UsoCFDI {
            get => _usoCFDI;
            set => SetPropertyValue(ref _usoCFDI, value);
        }
        public string TipoDeComprobante {
            get => _tipoDeComprobante;
            set => SetPropertyValue(ref _tipoDeComprobante, value);
        }
        /// <summary>
        /// Fecha, FechaTimbrado and the payment dates are plain strings stored without parsing, so
        /// their format is whatever the caller supplies.
        /// </summary>
        public string Fecha {
            get => _fecha;
            set => SetPropertyValue(ref _fecha, value);
        }
        public string Serie {
            get => _serie;
            set => SetPropertyValue(ref _serie, value);
        }
        public string Folio {
            get => _folio;
            set => SetPropertyValue(ref _folio, value);
        }
        /// <summary>
        /// Conceptos and ConceptosDespacho each hold one string, so several line items must already
        /// be combined into text before assignment.
        /// </summary>
        public string Conceptos {
            get => _conceptos;
            set => SetPropertyValue(ref _conceptos, value);
        }
        public string ConceptosDespacho {
            get => _conceptosDespacho;
            set => SetPropertyValue(ref _conceptosDespacho, value);
        }
        public decimal Importe {
            get => _importe;
            set => SetPropertyValue(ref _importe, value);
        }
        public decimal Descuento {
            get => _descuento;
            set => SetPropertyValue(ref _descuento, value);
        }
        public decimal Subtotal {
            get => _subtotal;
            set => SetPropertyValue(ref _subtotal, value);
        }
        public decimal BaseIEPS0 {
            get => _baseIEPS0;
            set => SetPropertyValue(ref _baseIEPS0, value);
        }
        /// <summary>
        /// Each IEPS bucket stores its base and its tax amount as independent properties; neither
        /// is computed from the other here.
        /// </summary>
        public decimal BaseIEPS03 {
            get => _baseIEPS03;
            set => SetPropertyValue(ref _baseIEPS03, value);
        }
        public decimal IEPS03 {
            get => _iEPS03;
            set => SetPropertyValue(ref _iEPS03, value);
        }
        public decimal BaseIEPS06 {
            get => _baseIEPS06;
            set => SetPropertyValue(ref _baseIEPS06, value);
        }
        public decimal IEPS06 {
            get => _iEPS06;
            set => SetPropertyValue(ref _iEPS06, value);
        }
        public decimal BaseIEPS07 {
            get => _baseIEPS07;
            set => SetPropertyValue(ref _baseIEPS07, value);
        }
        public decimal IEPS07 {
            get => _iEPS07;
            set => SetPropertyValue(ref _iEPS07, value);
        }
        public decimal BaseIEPS08 {
            get => _baseIEPS08;
            set => SetPropertyValue(ref _baseIEPS08, value);
        }
        public decimal IEPS08 {
            get => _iEPS08;
            set => SetPropertyValue(ref _iEPS08, value);
        }
        public decimal BaseIEPS09 {
            get => _baseIEPS09;
            set => SetPropertyValue(ref _baseIEPS09, value);
        }
        public decimal IEPS09 {
            get => _iEPS09;
            set => SetPropertyValue(ref _iEPS09, value);
        }
        public decimal BaseIEPS25 {
            get => _baseIEPS25;
            set => SetPropertyValue(ref _baseIEPS25, value);
        }
        public decimal IEPS25 {
            get => _iEPS25;
            set => SetPropertyValue(ref _iEPS25, value);
        }
        public decimal BaseIEPS265 {
            get => _baseIEPS265;
            set => SetPropertyValue(ref _baseIEPS265, value);
        }
        public decimal IEPS265 {
            get => _iEPS265;
            set => SetPropertyValue(ref _iEPS265, value);
        }
        public decimal BaseIEPS30 {
            get => _baseIEPS30;
            set => SetPropertyValue(ref _baseIEPS30, value);
        }
        public decimal IEPS30 {
            get => _iEPS30;
            set => SetPropertyValue(ref _iEPS30, value);
        }
        public decimal BaseIEPS304 {
            get => _baseIEPS304;
            set => SetPropertyValue(ref _baseIEPS304, value);
        }
        public decimal IEPS304 {
            get => _iEPS304;
            set => SetPropertyValue(ref _iEPS304, value);
        }
        public decimal BaseIEPS50 {
            get => _baseIEPS50;
            set => SetPropertyValue(ref _baseIEPS50, value);
        }
        public decimal IEPS50 {
            get => _iEPS50;
            set => SetPropertyValue(ref _iEPS50, value);
        }
        public decimal BaseIEPS53 {
            get => _baseIEPS53;
            set => SetPropertyValue(ref _baseIEPS53, value);
        }
        public decimal IEPS53 {
            get => _iEPS53;
            set => SetPropertyValue(ref _iEPS53, value);
        }
        public decimal BaseIEPS160 {
            get => _baseIEPS160;
            set => SetPropertyValue(ref _baseIEPS160, value);
        }
        public decimal IEPS160 {
            get => _iEPS160;
            set => SetPropertyValue(ref _iEPS160, value);
        }
        public decimal BaseIVA0 {
            get => _baseIVA0;
            set => SetPropertyValue(ref _baseIVA0, value);
        }
        public decimal BaseIVA0cont {
            get => _baseIVA0cont;
            set => SetPropertyValue(ref _baseIVA0cont, value);
        }
        public decimal BaseIVA8 {
            get => _baseIVA8;
            set => SetPropertyValue(ref _baseIVA8, value);
        }
        public decimal IVA8 {
            get => _iVA8;
            set => SetPropertyValue(ref _iVA8, value);
        }
        public decimal BaseIVA16 {
            get => _baseIVA16;
            set => SetPropertyValue(ref _baseIVA16, value);
        }
        public decimal IVA16 {
            get => _iVA16;
            set => SetPropertyValue(ref _iVA16, value);
        }
        /// <summary>
        /// A standalone amount, not a base-and-amount pair, and this class adds it to no IVA base.
        /// </summary>
        public decimal ExentoDeIVA {
            get => _exentoDeIVA;
            set => SetPropertyValue(ref _exentoDeIVA, value);
        }
        /// <summary>
        /// RetencionISR and the later IsrRetenido are separate properties with separate fields;
        /// assigning one leaves the other unchanged.
        /// </summary>
        public decimal RetencionISR {
            get => _retencionISR;
            set => SetPropertyValue(ref _retencionISR, value);
        }
        public decimal RetencionIVA {
            get => _retencionIVA;
            set => SetPropertyValue(ref _retencionIVA, value);
        }
        public decimal Total {
            get => _total;
            set => SetPropertyValue(ref _total, value);
        }
        /// <summary>
        /// Estatus, EsCancelable, EstatusCancelacion and ValidacionEFOS are all strings, so even a
        /// yes/no answer is kept as text rather than a bool.
        /// </summary>
        public string Estatus {
            get => _estatus;
            set => SetPropertyValue(ref _estatus, value);
        }
        public string EsCancelable {
            get => _esCancelable;
            set => SetPropertyValue(ref _esCancelable, value);
        }
        public string EstatusCancelacion {
            get => _estatusCancelacion;
            set => SetPropertyValue(ref _estatusCancelacion, value);
        }
        public string ValidacionEFOS {
            get => _validacionEFOS;
            set => SetPropertyValue(ref _validacionEFOS, value);
        }
        /// <summary>
        /// Stored independently of Total; nothing in this class fills it from the other amounts.
        /// </summary>
        public decimal ComprobacionDelTotal {
            get => _comprobacionDelTotal;
            set => SetPropertyValue(ref _comprobacionDelTotal, value);
        }
        public string FormaDePago {
            get => _formaDePago;
            set => SetPropertyValue(ref _formaDePago, value);
        }
        public string MetodoDePago {
            get => _metodoDePago;
            set => SetPropertyValue(ref _metodoDePago, value);
        }
        public string Version {
            get => _version;
            set => SetPropertyValue(ref _version, value);
        }
        public string Moneda {
            get => _moneda;
            set => SetPropertyValue(ref _moneda, value);
        }
        /// <summary>
        /// Stored as a decimal while Moneda is a string; no amount in this class is converted by
        /// this rate.
        /// </summary>
        public decimal TipoDeCambio {
            get => _tipoDeCambio;
            set => SetPropertyValue(ref _tipoDeCambio, value);
        }
        public string TipoDeRelacion {
            get => _tipoDeRelacion;
            set => SetPropertyValue(ref _tipoDeRelacion, value);
        }
        /// <summary>
        /// Holds one string; CfdiRelacionados.GetUUIDRelacionados produces text of this shape, for
        /// example two UUIDs A and B give "A, B".
        /// </summary>
        public string UUIDRelacionado {
            get => _uUIDRelacionado;
            set => SetPropertyValue(ref _uUIDRelacionado, value);
        }
        /// <summary>
        /// FechaDePagoComplemento, FormaDePagoComplemento and MonedaPagoComplemento each hold one
        /// value, so a complement with several Pago entries has to be reduced to one value per
        /// field before it fits this row.
        /// </summary>
        public string FechaDePagoComplemento {
            get => _fechaDePagoComplemento;
            set => SetPropertyValue(ref _fechaDePagoComplemento, value);
        }
        public string FormaDePagoComplemento {
            get => _formaDePagoComplemento;
            set => SetPropertyValue(ref _formaDePagoComplemento, value);
        }
        public string MonedaPagoComplemento {
            get => _monedaPagoComplemento;
            set => SetPropertyValue(ref _monedaPagoComplemento, value);
        }
        /// <summary>
        /// One decimal for the whole complement; ComplementoPagos.GetTotalPagos gives a figure of
        /// this kind as the sum of every Pago.Monto.
        /// </summary>
        public decimal MontoPagoComplemento {
            get => _montoPagoComplemento;
            set => SetPropertyValue(ref _montoPagoComplemento, value);
        }
        public string DocumentosRelacionados {
            get => _documentoRelacionado;
            set => SetPropertyValue(ref _documentoRelacionado, value);
        }
        /// <summary>
        /// A single text field; ComplementoPagos.GetPagosConcatenados produces a string of this
        /// kind, with one ||-terminated block per related document.
        /// </summary>
        public string DetallePagos {
            get => _detallePagos;
            set => SetPropertyValue(ref _detallePagos, value);
        }
        /// <summary>
        /// Periodicity, months and year of the global invoice are all strings, so the year is
        /// neither parsed nor range-checked here.
        /// </summary>
        public string InformacionGlobalPeriodicidad {
            get => _informacionGlobalPeriodicidad;
            set => SetPropertyValue(ref _informacionGlobalPeriodicidad, value);
        }
        public string InformacionGlobalMeses {
            get => _informacionGlobalMeses;
            set => SetPropertyValue(ref _informacionGlobalMeses, value);
        }
        public string InformacionGlobalAño {
            get => _informacionGlobalAño;
            set => SetPropertyValue(ref _informacionGlobalAño, value);
        }
        public string FechaTimbrado {
            get => _fechaTimbrado;
            set => SetPropertyValue(ref _fechaTimbrado, value);
        }
        public string FechaInicialPago {
            get => _fechaInicialPago;
            set => SetPropertyValue(ref _fechaInicialPago, value);
        }
        public string FechaFinalPago {
            get => _fechaFinalPago;
            set => SetPropertyValue(ref _fechaFinalPago, value);
        }
        public string FechaPago {
            get => _fechaPago;
            set => SetPropertyValue(ref _fechaPago, value);
        }
        public decimal IsrRetenido {
            get => _isrRetenido;
            set => SetPropertyValue(ref _isrRetenido, value);
        }
        /// <summary>
        /// Cfdi.GetErrores returns the concept errors joined with ", ", which fits this single
        /// string field.
        /// </summary>
        public string Errores {
            get => _errores;
            set => SetPropertyValue(ref _errores, value);
        }
    }
}
