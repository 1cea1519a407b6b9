/*
 * Parses CFDI XML files from disk into Cfdi objects, either one file at a time or for every .xml
 * file in a folder. ReadFromFolderAsync calls ReadCfdiAsync for each file, which loads the file
 * and checks its root. Read then walks the tree and hands the header, concepts, taxes, payments
 * and payroll sections to the Read* helpers. Every attribute goes through Text, Number, Date or
 * Catalog (Number via Rate), so a missing element or attribute yields an empty string, zero or
 * default date instead of an exception. Amounts are rounded to the instance's decimal count, tax
 * rates are not, and coded values are swapped for texts from one shared catalog.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi;

/// <summary>
/// Reads CFDI 3.3 and 4.0 XML files (Timbre Fiscal Digital, Pagos 1.0 and 2.0, Nómina 1.2)
/// into <see cref="Cfdi"/> objects, with the catalog texts of <see cref="CatalogoCfdi"/>.
/// </summary>
public class StandardCfdiReader : ICfdiReader<Cfdi>
{
    /// <summary>
    /// These namespaces identify the root version and locate the stamp, payment and payroll
    /// complements. Children of the root are looked up with the root's own namespace instead.
    /// </summary>
    private static readonly XNamespace _cfdi33 = "http://www.sat.gob.mx/cfd/3";
    private static readonly XNamespace _cfdi40 = "http://www.sat.gob.mx/cfd/4";
    private static readonly XNamespace _tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
    private static readonly XNamespace _pagos10 = "http://www.sat.gob.mx/Pagos";
    private static readonly XNamespace _pagos20 = "http://www.sat.gob.mx/Pagos20";
    private static readonly XNamespace _nomina12 = "http://www.sat.gob.mx/nomina12";
    /// <summary>
    /// Built once and shared by every reader instance; Catalog looks codes up in its dictionaries.
    /// </summary>
    private static readonly CatalogoCfdi _catalogo = new();

    /// <summary>
    /// Decimal places that Number rounds to. A change through RoundDecimals affects every Number
    /// call made afterwards. Math.Round accepts only 0 to 28, so any other value throws
    /// ArgumentOutOfRangeException at the first numeric attribute.
    /// </summary>
    private int _decimals;

    /// <summary>
    /// Picks AllDirectories or TopDirectoryOnly in ReadFromFolderAsync; ReadCfdiAsync does not use
    /// it.
    /// </summary>
    public bool SearchXmlInSubFolders { get; set; }

    /// <summary>
    /// Applies only to Concepto.Descripcion, through ToUpper with the current culture.
    /// </summary>
    public bool ConvertConceptsToUpperCase { get; set; }

    /// <summary>
    /// Defaults to six decimal places for every rounded amount.
    /// </summary>
    public StandardCfdiReader() : this(6)
    {
    }

    public StandardCfdiReader(int decimals)
    {
        _decimals = decimals;
    }

    /// <summary>Rounds the numbers read from the XML to the given decimals.</summary>
    public StandardCfdiReader RoundDecimals(int decimals)
    {
        _decimals = decimals;
        // Returns the same instance so the call can be chained, for example new
        // StandardCfdiReader().RoundDecimals(2), and the setting stays for every later read.
        return this;
    }

    /// <summary>
    /// Reads the files one after another into one list. An exception from any file aborts the whole
    /// call, and the Cfdi objects already read are not returned.
    /// </summary>
    public async Task<List<Cfdi>> ReadFromFolderAsync(string folderPath, CancellationToken token, IProgress<double>? progress = null)
    {
        // Runs before the try block, so a missing or inaccessible folder throws without the final
        // progress reset to 0.
        string[] files = Directory.GetFiles(folderPath, "*.xml",
            SearchXmlInSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

        List<Cfdi> cfdis = [];
        // Number of the file about to be reported; it starts at 1 because each report is made
        // after its file is read.
        double actualProgress = 1;

        try
        {
            foreach (string file in files)
            {
                // No progress is passed on, so the 100-then-0 reports of ReadCfdiAsync do not
                // interleave with the folder percentages. The token still reaches
                // XDocument.LoadAsync, so cancellation stops the loop with an exception.
                cfdis.Add(await ReadCfdiAsync(file, token).ConfigureAwait(false));
                // Reports the percentage of files done as a whole number rounded away from zero.
                // With 3 files the reports are 33.33 → 33, 66.67 → 67, then 100. The
                // post-increment divides the current count before adding one.
                progress?.Report(Math.Round(actualProgress++ / files.Length * 100, MidpointRounding.AwayFromZero));
            }
        }
        finally
        {
            // Resets progress to 0 after success, cancellation or failure. With no files this is
            // the only report, and an empty list is returned.
            progress?.Report(0);
        }

        return cfdis;
    }

    /// <summary>
    /// Loads and maps one file. An invalid XML file, or a root that is not a 3.3 or 4.0
    /// Comprobante, raises InvalidDataException naming the path; errors from File.OpenRead
    /// propagate unchanged.
    /// </summary>
    public async Task<Cfdi> ReadCfdiAsync(string xmlPath, CancellationToken token, IProgress<double>? progress = null)
    {
        XDocument document;
        // The stream is closed as soon as the tree is loaded, before any mapping starts.
        await using (FileStream stream = File.OpenRead(xmlPath))
        {
            try
            {
                document = await XDocument.LoadAsync(stream, LoadOptions.None, token).ConfigureAwait(false);
            }
            catch (XmlException ex)
            {
                // Only XmlException is wrapped, keeping the parser message and the original as the
                // inner exception. Cancellation from LoadAsync is not caught here.
                throw new InvalidDataException($"El archivo \"{xmlPath}\" no es un XML válido: {ex.Message}", ex);
            }
        }

        // LoadAsync already throws on a document without a root element, so Root is set by this
        // point.
        XElement root = document.Root!;
        // The root's namespace is reused for Emisor, Receptor, Conceptos and the other main
        // children, which lets one code path read both versions.
        XNamespace ns = root.Name.Namespace;
        if (root.Name.LocalName != "Comprobante" || (ns != _cfdi33 && ns != _cfdi40))
        {
            throw new InvalidDataException($"El archivo \"{xmlPath}\" no es un CFDI versión 3.3 o 4.0.");
        }

        Cfdi cfdi = Read(root, ns);
        cfdi.Path = xmlPath;

        // Reports completion and then resets straight away; a single-file caller sees no
        // intermediate steps.
        progress?.Report(100);
        progress?.Report(0);

        return cfdi;
    }

    private Cfdi Read(XElement root, XNamespace ns)
    {
        Cfdi cfdi = new();
        // The stamp sits under Complemento. If either element is missing, timbre is null, and UUID
        // plus all stamp fields end up empty or default.
        XElement? complemento = root.Element(ns + "Complemento");
        XElement? timbre = complemento?.Element(_tfd + "TimbreFiscalDigital");

        cfdi.UUID = Text(timbre, "UUID");
        cfdi.Comprobante = ReadComprobante(root, timbre);

        XElement? emisor = root.Element(ns + "Emisor");
        cfdi.Emisor.RFC = Text(emisor, "Rfc");
        cfdi.Emisor.Nombre = Text(emisor, "Nombre");
        // Catalog swaps the code for its text, or keeps the code when the catalog has no entry for
        // it.
        cfdi.Emisor.RegimenFiscal = Catalog(_catalogo.RegimenFiscal, Text(emisor, "RegimenFiscal"));

        XElement? receptor = root.Element(ns + "Receptor");
        cfdi.Receptor.RFC = Text(receptor, "Rfc");
        cfdi.Receptor.Nombre = Text(receptor, "Nombre");
        cfdi.Receptor.DomicilioFiscalReceptor = Text(receptor, "DomicilioFiscalReceptor");
        cfdi.Receptor.ResidenciaFiscal = Text(receptor, "ResidenciaFiscal");
        cfdi.Receptor.NumRegIdTrib = Text(receptor, "NumRegIdTrib");
        cfdi.Receptor.RegimenFiscalReceptor = Catalog(_catalogo.RegimenFiscal, Text(receptor, "RegimenFiscalReceptor"));
        cfdi.Receptor.UsoCFDI = Catalog(_catalogo.UsoCFDI, Text(receptor, "UsoCFDI"));

        XElement? informacionGlobal = root.Element(ns + "InformacionGlobal");
        cfdi.InformacionGlobal.Periodicidad = Catalog(_catalogo.Periodicidad, Text(informacionGlobal, "Periodicidad"));
        cfdi.InformacionGlobal.Meses = Catalog(_catalogo.Meses, Text(informacionGlobal, "Meses"));
        cfdi.InformacionGlobal.Año = Text(informacionGlobal, "Año");

        // Several CfdiRelacionados groups are merged into one collection. TipoRelacion comes from
        // the first group whose translated value is non-empty, and every group's UUIDs are added
        // in document order.
        foreach (XElement relacionados in root.Elements(ns + "CfdiRelacionados"))
        {
            if (string.IsNullOrEmpty(cfdi.CfdiRelacionados.TipoRelacion))
                cfdi.CfdiRelacionados.TipoRelacion = Catalog(_catalogo.TipoRelacion, Text(relacionados, "TipoRelacion"));

            foreach (XElement relacionado in relacionados.Elements(ns + "CfdiRelacionado"))
                cfdi.CfdiRelacionados.Add(new CfdiRelacionado { UUID = Text(relacionado, "UUID") });
        }

        // Elements on the sequence flattens the Concepto children of every Conceptos element; with
        // none present the list stays empty.
        foreach (XElement concepto in root.Elements(ns + "Conceptos").Elements(ns + "Concepto"))
            cfdi.Conceptos.Add(ReadConcepto(concepto, ns));

        // The root Impuestos element may be absent, in which case ReadImpuestos returns zero
        // totals and empty lists.
        cfdi.Impuestos = ReadImpuestos(root.Element(ns + "Impuestos"), ns);

        // Pagos 2.0 is tried first, so when both complements exist only the 2.0 one is read.
        // Without either, ComplementoPagos keeps whatever value Cfdi gives it.
        XElement? pagos = complemento?.Element(_pagos20 + "Pagos") ?? complemento?.Element(_pagos10 + "Pagos");
        if (pagos is not null)
            cfdi.ComplementoPagos = ReadPagos(pagos);

        // ReadNomina also writes into cfdi.Emisor and cfdi.Receptor, so it gets the same Cfdi
        // filled above. It sets only payroll fields, leaving RFC, Nombre and the other values
        // already read untouched.
        XElement? nomina = complemento?.Element(_nomina12 + "Nomina");
        if (nomina is not null)
        {
            cfdi.EsNomina = true;
            cfdi.ComplementoNomina = ReadNomina(nomina, cfdi);
        }

        return cfdi;
    }

    private Comprobante ReadComprobante(XElement root, XElement? timbre)
    {
        // Importe keeps the SubTotal attribute and Subtotal is net of discount. SubTotal=1000.00
        // and Descuento=150.00 give Importe 1000, Descuento 150 and Subtotal 850. A missing
        // Descuento reads as 0, making Subtotal equal Importe.
        decimal subTotal = Number(root, "SubTotal");
        decimal descuento = Number(root, "Descuento");

        // Stamp values come from timbre, and become empty strings and default dates when it is
        // null.
        return new Comprobante
        {
            Version = Text(root, "Version"),
            Serie = Text(root, "Serie"),
            Folio = Text(root, "Folio"),
            Fecha = Date(root, "Fecha"),
            Sello = Text(root, "Sello"),
            NoCertificado = Text(root, "NoCertificado"),
            FormaPago = Catalog(_catalogo.FormaDePago, Text(root, "FormaPago")),
            CondicionesDePago = Text(root, "CondicionesDePago"),
            Importe = subTotal,
            Descuento = descuento,
            Subtotal = subTotal - descuento,
            Moneda = Text(root, "Moneda"),
            TipoCambio = Number(root, "TipoCambio"),
            Total = Number(root, "Total"),
            TipoComprobante = Catalog(_catalogo.TipoDeComprobante, Text(root, "TipoDeComprobante")),
            Exportacion = Catalog(_catalogo.Exportacion, Text(root, "Exportacion")),
            MetodoPago = Catalog(_catalogo.MetodoDePago, Text(root, "MetodoPago")),
            LugarExpedicion = Text(root, "LugarExpedicion"),
            VersionTimbreFiscalDigital = Text(timbre, "Version"),
            FechaTimbrado = Date(timbre, "FechaTimbrado"),
            RfcProvCertif = Text(timbre, "RfcProvCertif"),
            Leyenda = Text(timbre, "Leyenda"),
            SelloCFD = Text(timbre, "SelloCFD"),
            NoCertificadoSAT = Text(timbre, "NoCertificadoSAT"),
            SelloSAT = Text(timbre, "SelloSAT"),
        };
    }

    private Concepto ReadConcepto(XElement concepto, XNamespace ns)
    {
        // Follows the same rule as the header: Importe=200 and Descuento=20 give Subtotal 180, and
        // a missing Descuento reads as 0.
        decimal importe = Number(concepto, "Importe");
        decimal descuento = Number(concepto, "Descuento");
        string descripcion = Text(concepto, "Descripcion");

        // InformacionAduanera and CuentaPredial take only the first matching child, since Element
        // returns the first. The concept's own Impuestos goes through the same ReadImpuestos as
        // the document totals.
        return new Concepto
        {
            ClaveProdServ = Text(concepto, "ClaveProdServ"),
            NoIdentificacion = Text(concepto, "NoIdentificacion"),
            Cantidad = Number(concepto, "Cantidad"),
            ClaveUnidad = Text(concepto, "ClaveUnidad"),
            Unidad = Text(concepto, "Unidad"),
            Descripcion = ConvertConceptsToUpperCase ? descripcion.ToUpper() : descripcion,
            ValorUnitario = Number(concepto, "ValorUnitario"),
            Importe = importe,
            Descuento = descuento,
            Subtotal = importe - descuento,
            ObjetoImpuesto = Catalog(_catalogo.ObjetoImpuesto, Text(concepto, "ObjetoImp")),
            Impuestos = ReadImpuestos(concepto.Element(ns + "Impuestos"), ns),
            InformacionAduanera = new() { NumeroPedimento = Text(concepto.Element(ns + "InformacionAduanera"), "NumeroPedimento") },
            CuentaPredial = Text(concepto.Element(ns + "CuentaPredial"), "Numero"),
        };
    }

    private Impuestos ReadImpuestos(XElement? impuestos, XNamespace ns)
    {
        // Totals are read before the null check because Number accepts a null element and yields
        // 0.
        Impuestos result = new()
        {
            TotalImpuestosTrasladados = Number(impuestos, "TotalImpuestosTrasladados"),
            TotalImpuestosRetenidos = Number(impuestos, "TotalImpuestosRetenidos"),
        };

        if (impuestos is null)
            return result;

        // Collects Traslado nodes under every Traslados child. TasaOCuota uses Rate, so after
        // RoundDecimals(2) a rate of 0.265000 stays 0.265000 instead of becoming 0.27.
        foreach (XElement traslado in impuestos.Elements(ns + "Traslados").Elements(ns + "Traslado"))
        {
            result.Traslados.Add(new Traslado
            {
                Impuesto = Text(traslado, "Impuesto"),
                TipoFactor = Text(traslado, "TipoFactor"),
                Base = Number(traslado, "Base"),
                TasaOCuota = Rate(traslado, "TasaOCuota"),
                Importe = Number(traslado, "Importe"),
            });
        }

        foreach (XElement retencion in impuestos.Elements(ns + "Retenciones").Elements(ns + "Retencion"))
        {
            result.Retenciones.Add(new Retencion
            {
                Impuesto = Text(retencion, "Impuesto"),
                TipoFactor = Text(retencion, "TipoFactor"),
                Base = Number(retencion, "Base"),
                TasaOCuota = Rate(retencion, "TasaOCuota"),
                Importe = Number(retencion, "Importe"),
            });
        }

        return result;
    }

    private ComplementoPagos ReadPagos(XElement pagos)
    {
        // Uses the Pagos element's own namespace, so the same code reads 1.0 and 2.0 children.
        // Sections a file lacks, such as Totales, read as zeros.
        XNamespace ns = pagos.Name.Namespace;
        ComplementoPagos result = new() { Version = Text(pagos, "Version") };

        XElement? totales = pagos.Element(ns + "Totales");
        result.Totales.TotalRetencionesISR = Number(totales, "TotalRetencionesISR");
        result.Totales.TotalRetencionesIVA = Number(totales, "TotalRetencionesIVA");
        result.Totales.TotalRetencionesIEPS = Number(totales, "TotalRetencionesIEPS");
        result.Totales.TotalTrasladosBaseIVA0 = Number(totales, "TotalTrasladosBaseIVA0");
        result.Totales.TotalTrasladosImpuestoIVA0 = Number(totales, "TotalTrasladosImpuestoIVA0");
        result.Totales.TotalTrasladosBaseIVA8 = Number(totales, "TotalTrasladosBaseIVA8");
        result.Totales.TotalTrasladosImpuestoIVA8 = Number(totales, "TotalTrasladosImpuestoIVA8");
        result.Totales.TotalTrasladosBaseIVA16 = Number(totales, "TotalTrasladosBaseIVA16");
        result.Totales.TotalTrasladosImpuestoIVA16 = Number(totales, "TotalTrasladosImpuestoIVA16");
        result.Totales.TotalTrasladosBaseIVAExento = Number(totales, "TotalTrasladosBaseIVAExento");
        result.Totales.MontoTotalPagos = Number(totales, "MontoTotalPagos");

        foreach (XElement pago in pagos.Elements(ns + "Pago"))
        {
            Pago item = new()
            {
                FechaPago = Date(pago, "FechaPago"),
                FormaDePagoP = Catalog(_catalogo.FormaDePago, Text(pago, "FormaDePagoP")),
                MonedaP = Text(pago, "MonedaP"),
                TipoCambioP = Number(pago, "TipoCambioP"),
                Monto = Number(pago, "Monto"),
                NumOperacion = Text(pago, "NumOperacion"),
                RfcEmisorCtaOrd = Text(pago, "RfcEmisorCtaOrd"),
                NomBancoOrdExt = Text(pago, "NomBancoOrdExt"),
                CtaOrdenante = Text(pago, "CtaOrdenante"),
                RfcEmisorCtaBen = Text(pago, "RfcEmisorCtaBen"),
                CtaBeneficiario = Text(pago, "CtaBeneficiario"),
                TipoCadPago = Text(pago, "TipoCadPago"),
            };

            foreach (XElement docto in pago.Elements(ns + "DoctoRelacionado"))
            {
                // NumParcialidad is rounded by Number and then truncated by the int cast.
                // ObjetoImpDR shares the ObjetoImpuesto catalog with concepts.
                DoctoRelacionado doctoRelacionado = new()
                {
                    IdDocumento = Text(docto, "IdDocumento"),
                    Serie = Text(docto, "Serie"),
                    Folio = Text(docto, "Folio"),
                    NumParcialidad = (int)Number(docto, "NumParcialidad"),
                    ImpSaldoAnt = Number(docto, "ImpSaldoAnt"),
                    ImpPagado = Number(docto, "ImpPagado"),
                    ImpSaldoInsoluto = Number(docto, "ImpSaldoInsoluto"),
                    ObjetoImpDR = Catalog(_catalogo.ObjetoImpuesto, Text(docto, "ObjetoImpDR")),
                };

                XElement? impuestosDR = docto.Element(ns + "ImpuestosDR");
                // When ImpuestosDR is absent, the null-conditional chain short-circuits to null
                // and ?? [] supplies an empty sequence, so the loop does not run.
                foreach (XElement traslado in impuestosDR?.Elements(ns + "TrasladosDR").Elements(ns + "TrasladoDR") ?? [])
                {
                    doctoRelacionado.ImpuestosDR.TrasladosDR.Add(new TrasladoDR
                    {
                        ImpuestoDR = Text(traslado, "ImpuestoDR"),
                        TipoFactorDR = Text(traslado, "TipoFactorDR"),
                        BaseDR = Number(traslado, "BaseDR"),
                        TasaOCuotaDR = Rate(traslado, "TasaOCuotaDR"),
                        ImporteDR = Number(traslado, "ImporteDR"),
                    });
                }

                foreach (XElement retencion in impuestosDR?.Elements(ns + "RetencionesDR").Elements(ns + "RetencionDR") ?? [])
                {
                    doctoRelacionado.ImpuestosDR.RetencionesDR.Add(new RetencionDR
                    {
                        ImpuestoDR = Text(retencion, "ImpuestoDR"),
                        TipoFactorDR = Text(retencion, "TipoFactorDR"),
                        BaseDR = Number(retencion, "BaseDR"),
                        TasaOCuotaDR = Rate(retencion, "TasaOCuotaDR"),
                        ImporteDR = Number(retencion, "ImporteDR"),
                    });
                }

                item.DocumentosRelacionados.Add(doctoRelacionado);
            }

            // Payment-level taxes use the same null handling as ImpuestosDR.
            XElement? impuestosP = pago.Element(ns + "ImpuestosP");
            foreach (XElement traslado in impuestosP?.Elements(ns + "TrasladosP").Elements(ns + "TrasladoP") ?? [])
            {
                item.ImpuestosP.TrasladosP.Add(new TrasladoP
                {
                    ImpuestoP = Text(traslado, "ImpuestoP"),
                    TipoFactorP = Text(traslado, "TipoFactorP"),
                    BaseP = Number(traslado, "BaseP"),
                    TasaOCuotaP = Rate(traslado, "TasaOCuotaP"),
                    ImporteP = Number(traslado, "ImporteP"),
                });
            }

            // Only ImpuestoP and ImporteP are read for RetencionP; it gets no base, factor or
            // rate.
            foreach (XElement retencion in impuestosP?.Elements(ns + "RetencionesP").Elements(ns + "RetencionP") ?? [])
            {
                item.ImpuestosP.RetencionesP.Add(new RetencionP
                {
                    ImpuestoP = Text(retencion, "ImpuestoP"),
                    ImporteP = Number(retencion, "ImporteP"),
                });
            }

            result.Pagos.Add(item);
        }

        return result;
    }

    private ComplementoNomina ReadNomina(XElement nomina, Cfdi cfdi)
    {
        // Payroll 1.2 is the only namespace handled, matching the element Read passes in.
        XNamespace ns = _nomina12;

        // Payroll issuer and receiver data go onto the shared Cfdi rather than into the result. An
        // absent Emisor or EntidadSNCF child leaves those fields empty or zero.
        XElement? emisor = nomina.Element(ns + "Emisor");
        cfdi.Emisor.Curp = Text(emisor, "Curp");
        cfdi.Emisor.RegistroPatronal = Text(emisor, "RegistroPatronal");
        XElement? entidadSNCF = emisor?.Element(ns + "EntidadSNCF");
        cfdi.Emisor.EntidadSNCF.OrigenRecurso = Catalog(_catalogo.OrigenRecurso, Text(entidadSNCF, "OrigenRecurso"));
        cfdi.Emisor.EntidadSNCF.MontoRecursoPropio = Number(entidadSNCF, "MontoRecursoPropio");

        XElement? receptor = nomina.Element(ns + "Receptor");
        cfdi.Receptor.Curp = Text(receptor, "Curp");
        cfdi.Receptor.NumSeguridadSocial = Text(receptor, "NumSeguridadSocial");
        cfdi.Receptor.FechaInicioRelLaboral = Text(receptor, "FechaInicioRelLaboral");
        // The attribute is looked up with its diaeresis as written, and its value stays text.
        cfdi.Receptor.Antiguedad = Text(receptor, "Antigüedad");
        cfdi.Receptor.TipoContrato = Catalog(_catalogo.TipoContrato, Text(receptor, "TipoContrato"));
        cfdi.Receptor.Sindicalizado = Text(receptor, "Sindicalizado");
        cfdi.Receptor.TipoJornada = Catalog(_catalogo.TipoJornada, Text(receptor, "TipoJornada"));
        cfdi.Receptor.TipoRegimen = Catalog(_catalogo.TipoRegimen, Text(receptor, "TipoRegimen"));
        cfdi.Receptor.NumEmpleado = Text(receptor, "NumEmpleado");
        cfdi.Receptor.Departamento = Text(receptor, "Departamento");
        cfdi.Receptor.Puesto = Text(receptor, "Puesto");
        cfdi.Receptor.RiesgoPuesto = Catalog(_catalogo.RiesgoPuesto, Text(receptor, "RiesgoPuesto"));
        cfdi.Receptor.PeriodicidadPago = Catalog(_catalogo.PeriodicidadPago, Text(receptor, "PeriodicidadPago"));
        cfdi.Receptor.Banco = Catalog(_catalogo.Banco, Text(receptor, "Banco"));
        cfdi.Receptor.CuentaBancaria = Text(receptor, "CuentaBancaria");
        cfdi.Receptor.SalarioBaseCotApor = Number(receptor, "SalarioBaseCotApor");
        cfdi.Receptor.SalarioDiarioIntegrado = Number(receptor, "SalarioDiarioIntegrado");
        cfdi.Receptor.ClaveEntFed = Catalog(_catalogo.EntidadFederativa, Text(receptor, "ClaveEntFed"));

        // Payroll dates stay strings here, unlike Pago.FechaPago, which Date parses.
        ComplementoNomina result = new()
        {
            Version = Text(nomina, "Version"),
            TipoNomina = Catalog(_catalogo.TipoNomina, Text(nomina, "TipoNomina")),
            FechaPago = Text(nomina, "FechaPago"),
            FechaInicialPago = Text(nomina, "FechaInicialPago"),
            FechaFinalPago = Text(nomina, "FechaFinalPago"),
            NumDiasPagados = Number(nomina, "NumDiasPagados"),
            TotalPercepciones = Number(nomina, "TotalPercepciones"),
            TotalDeducciones = Number(nomina, "TotalDeducciones"),
            TotalOtrosPagos = Number(nomina, "TotalOtrosPagos"),
        };

        XElement? percepciones = nomina.Element(ns + "Percepciones");
        result.Percepciones.TotalSueldos = Number(percepciones, "TotalSueldos");
        result.Percepciones.TotalSeparacionIndemnizacion = Number(percepciones, "TotalSeparacionIndemnizacion");
        result.Percepciones.TotalJubilacionPensionRetiro = Number(percepciones, "TotalJubilacionPensionRetiro");
        result.Percepciones.TotalGravado = Number(percepciones, "TotalGravado");
        result.Percepciones.TotalExento = Number(percepciones, "TotalExento");

        // ?? [] keeps the loop empty when Percepciones is missing. Each row's HorasExtra children
        // are projected into a list. NumHorasExtra comes from the HorasExtra attribute, and days
        // and hours are rounded and then truncated by the int casts.
        foreach (XElement percepcion in percepciones?.Elements(ns + "Percepcion") ?? [])
        {
            result.Percepciones.ListaPercepciones.Add(new Percepcion
            {
                TipoPercepcion = Catalog(_catalogo.TipoPercepcion, Text(percepcion, "TipoPercepcion")),
                Clave = Text(percepcion, "Clave"),
                Concepto = Text(percepcion, "Concepto"),
                ImporteGravado = Number(percepcion, "ImporteGravado"),
                ImporteExento = Number(percepcion, "ImporteExento"),
                HorasExtra = percepcion.Elements(ns + "HorasExtra").Select(horas => new HorasExtra
                {
                    Dias = (int)Number(horas, "Dias"),
                    TipoHoras = Catalog(_catalogo.TipoHoras, Text(horas, "TipoHoras")),
                    NumHorasExtra = (int)Number(horas, "HorasExtra"),
                    ImportePagado = Number(horas, "ImportePagado"),
                }).ToList(),
            });
        }

        // Both of these sections are optional children of Percepciones; when either is absent, all
        // its fields read 0.
        XElement? jubilacion = percepciones?.Element(ns + "JubilacionPensionRetiro");
        result.Percepciones.JubilacionPensionRetiro.TotalUnaExhibicion = Number(jubilacion, "TotalUnaExhibicion");
        result.Percepciones.JubilacionPensionRetiro.TotalParcialidad = Number(jubilacion, "TotalParcialidad");
        result.Percepciones.JubilacionPensionRetiro.MontoDiario = Number(jubilacion, "MontoDiario");
        result.Percepciones.JubilacionPensionRetiro.IngresoAcumulable = Number(jubilacion, "IngresoAcumulable");
        result.Percepciones.JubilacionPensionRetiro.IngresoNoAcumulable = Number(jubilacion, "IngresoNoAcumulable");

        XElement? separacion = percepciones?.Element(ns + "SeparacionIndemnizacion");
        result.Percepciones.SeparacionIndemnizacion.TotalPagado = Number(separacion, "TotalPagado");
        result.Percepciones.SeparacionIndemnizacion.NumAñosServicio = (int)Number(separacion, "NumAñosServicio");
        result.Percepciones.SeparacionIndemnizacion.UltimoSueldoMensOrd = Number(separacion, "UltimoSueldoMensOrd");
        result.Percepciones.SeparacionIndemnizacion.IngresoAcumulable = Number(separacion, "IngresoAcumulable");
        result.Percepciones.SeparacionIndemnizacion.IngresoNoAcumulable = Number(separacion, "IngresoNoAcumulable");

        XElement? deducciones = nomina.Element(ns + "Deducciones");
        result.Deducciones.TotalOtrasDeducciones = Number(deducciones, "TotalOtrasDeducciones");
        result.Deducciones.TotalImpuestosRetenidos = Number(deducciones, "TotalImpuestosRetenidos");

        // The ?? [] guard leaves the list empty when Deducciones is missing.
        foreach (XElement deduccion in deducciones?.Elements(ns + "Deduccion") ?? [])
        {
            result.Deducciones.ListaDeducciones.Add(new Deduccion
            {
                TipoDeduccion = Catalog(_catalogo.TipoDeduccion, Text(deduccion, "TipoDeduccion")),
                Clave = Text(deduccion, "Clave"),
                Concepto = Text(deduccion, "Concepto"),
                Importe = Number(deduccion, "Importe"),
            });
        }

        // Elements is called on a sequence rather than on a possibly null element, so a missing
        // OtrosPagos yields no items without a guard.
        foreach (XElement otroPago in nomina.Elements(ns + "OtrosPagos").Elements(ns + "OtroPago"))
        {
            // SubsidioAlEmpleo is always created; a missing child gives SubsidioCausado 0.
            result.OtrosPagos.Add(new OtroPago
            {
                TipoOtroPago = Catalog(_catalogo.TipoOtroPago, Text(otroPago, "TipoOtroPago")),
                Clave = Text(otroPago, "Clave"),
                Concepto = Text(otroPago, "Concepto"),
                Importe = Number(otroPago, "Importe"),
                SubsidioAlEmpleo = new() { SubsidioCausado = Number(otroPago.Element(ns + "SubsidioAlEmpleo"), "SubsidioCausado") },
            });
        }

        // DiasIncapacidad is rounded and then truncated by the cast; rows are added in document
        // order.
        foreach (XElement incapacidad in nomina.Elements(ns + "Incapacidades").Elements(ns + "Incapacidad"))
        {
            result.Incapacidades.Add(new Incapacidad
            {
                DiasIncapacidad = (int)Number(incapacidad, "DiasIncapacidad"),
                TipoIncapacidad = Catalog(_catalogo.TipoIncapacidad, Text(incapacidad, "TipoIncapacidad")),
                ImporteMonetario = Number(incapacidad, "ImporteMonetario"),
            });
        }

        return result;
    }

    /// <summary>
    /// A null element and a missing attribute both give an empty string; present values come back
    /// untrimmed.
    /// </summary>
    private static string Text(XElement? element, string attribute)
        => element?.Attribute(attribute)?.Value ?? string.Empty;

    /// <summary>
    /// Parses through Rate: invariant culture with NumberStyles.Number, accepting a sign, a decimal
    /// point, thousands separators and surrounding whitespace but no exponent, and anything
    /// unparsable reads 0. Rounding is away from zero, so with 2 decimals 10.125 becomes 10.13, not
    /// 10.12.
    /// </summary>
    private decimal Number(XElement? element, string attribute)
        => Math.Round(Rate(element, attribute), _decimals, MidpointRounding.AwayFromZero);

    /// <summary>A number as written: tax rates are not rounded to the report's decimals.</summary>
    private static decimal Rate(XElement? element, string attribute)
        => decimal.TryParse(Text(element, attribute), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value)
            ? value
            : 0;

    /// <summary>
    /// Parses with the invariant culture. A missing or unparsable value gives default(DateTime)
    /// rather than an error, and text without an offset yields Unspecified kind.
    /// </summary>
    private static DateTime Date(XElement? element, string attribute)
        => DateTime.TryParse(Text(element, attribute), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value)
            ? value
            : default;

    /// <summary>
    /// Returns the catalog text for a known code and the code itself otherwise, so values outside
    /// the catalog are kept as read.
    /// </summary>
    private static string Catalog(Dictionary<string, string> catalog, string code)
        => catalog.TryGetValue(code, out string? text) ? text : code;
}
