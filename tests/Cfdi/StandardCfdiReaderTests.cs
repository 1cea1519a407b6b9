/*
 * Reads CFDI XML fixtures from TestData into Models.Cfdi objects and checks the mapped fields.
 * ReadCfdiAsync takes one file; ReadFromFolderAsync takes a whole folder. Every test builds a
 * fresh StandardCfdiReader with the argument 6. The folder test sets options on the reader before
 * reading: SearchXmlInSubFolders, ConvertConceptsToUpperCase and RoundDecimals(1), chained. The
 * last test shows that a bad file makes the read throw rather than be skipped.
 */
using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi.Tests.Cfdi;

public class StandardCfdiReaderTests
{
	[Fact]
	public async Task Reads_one_cfdi_with_its_parties_concepts_taxes_stamp_and_catalog_texts()
	{
		// Every assertion in this test reads this one object, built from the ingreso 4.0 fixture.
		Models.Cfdi cfdi = await new StandardCfdiReader(6).ReadCfdiAsync(TestData.CfdiFile("ingreso-4.0.xml"), CancellationToken.None);

		Assert.Equal("6A0C2B5E-1D3F-4A7B-9C8D-101010101010", cfdi.UUID);
		// Catalog fields come back as the code followed by its description, here regime 601 with
		// its name, not the bare code.
		Assert.Equal(("EKU9003173C9", "ESCUELA KEMPER URGATE", "601 General de Ley Personas Morales"),
			(cfdi.Emisor.RFC, cfdi.Emisor.Nombre, cfdi.Emisor.RegimenFiscal));
		Assert.Equal(("URE180429TM6", "UNIVERSIDAD ROBOTICA ESPAÑOLA", "65000"),
			(cfdi.Receptor.RFC, cfdi.Receptor.Nombre, cfdi.Receptor.DomicilioFiscalReceptor));
		// Only the code is pinned, so the catalog text after it can change without breaking the
		// test.
		Assert.StartsWith("G03", cfdi.Receptor.UsoCFDI);

		Comprobante comprobante = cfdi.Comprobante;
		Assert.Equal(("4.0", "A", "101", "MXN", "42501"), (comprobante.Version, comprobante.Serie, comprobante.Folio, comprobante.Moneda, comprobante.LugarExpedicion));
		Assert.Equal("Ingreso", comprobante.TipoComprobante);
		Assert.Equal("PUE Pago en una sola exhibición", comprobante.MetodoPago);
		Assert.Equal("03 Transferencia electrónica de fondos", comprobante.FormaPago);
		Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 0), comprobante.Fecha);
		// Worked totals: subtotal 1500 plus 240 of transferred tax minus 100 withheld gives a
		// total of 1640, with no discount.
		Assert.Equal((1500m, 0m, 1500m, 1640m), (comprobante.Importe, comprobante.Descuento, comprobante.Subtotal, comprobante.Total));
		Assert.Equal(new DateTime(2024, 3, 15, 10, 31, 5), comprobante.FechaTimbrado);
		Assert.Equal(("1.1", "SAT970701NN3", "30001000000500003456"), (comprobante.VersionTimbreFiscalDigital, comprobante.RfcProvCertif, comprobante.NoCertificadoSAT));
		// Only the tail of the seal is compared, because the full value is long.
		Assert.EndsWith("RUZHSA==", comprobante.Sello);

		Assert.Equal(2, cfdi.Conceptos.Count());
		Concepto consultoria = cfdi.Conceptos.First();
		Assert.Equal(("80111600", "Servicio de consultoría", 1000m), (consultoria.ClaveProdServ, consultoria.Descripcion, consultoria.Importe));
		Assert.Equal("02 Sí objeto de impuesto", consultoria.ObjetoImpuesto);
		Traslado iva = Assert.Single(consultoria.Impuestos.Traslados);
		// For IVA at rate 0.16 on a base of 1000, the amount is 160.
		Assert.Equal(("002", "Tasa", 1000m, 0.16m, 160m), (iva.Impuesto, iva.TipoFactor, iva.Base, iva.TasaOCuota, iva.Importe));
		Retencion isr = Assert.Single(consultoria.Impuestos.Retenciones);
		Assert.Equal(("001", 100m), (isr.Impuesto, isr.Importe));

		// A transferred total of 240 at 16% matches the 1500 IVA base that the next line expects
		// over both concepts (240 / 0.16 = 1500).
		Assert.Equal((240m, 100m), (cfdi.Impuestos.TotalImpuestosTrasladados, cfdi.Impuestos.TotalImpuestosRetenidos));
		Assert.Equal(1500m, cfdi.Conceptos.GetBaseImpuesto(Impuestos.IVA, Impuestos.IVA16, Conceptos.Imptos.Trasladados));
		// ComplementoNomina is not null even for a CFDI that is not payroll; its FechaPago is
		// empty instead.
		Assert.False(cfdi.EsNomina);
		Assert.Empty(cfdi.ComplementoNomina.FechaPago);
	}

	[Fact]
	public async Task Reads_a_folder_with_or_without_subfolders_applying_the_options()
	{
		// The two fixtures sit at the top of the folder. The payroll file goes into the Marzo
		// subfolder, so the two reads below differ by exactly that file.
		string folder = TestData.FolderWith("ingreso-4.0.xml", "egreso-3.3.xml");
		string subfolder = Directory.CreateDirectory(Path.Combine(folder, "Marzo")).FullName;
		File.Copy(TestData.CfdiFile("nomina-1.2.xml"), Path.Combine(subfolder, "nomina-1.2.xml"));

		// A default reader does not descend into subfolders, so only the two top-level files
		// count.
		List<Models.Cfdi> topOnly = await new StandardCfdiReader(6).ReadFromFolderAsync(folder, CancellationToken.None);
		Assert.Equal(2, topOnly.Count);

		ProgressRecorder progress = new();
		// The options are set in the initializer. RoundDecimals returns the reader, which lets the
		// read be chained onto it.
		List<Models.Cfdi> all = await new StandardCfdiReader(6) { SearchXmlInSubFolders = true, ConvertConceptsToUpperCase = true }
			.RoundDecimals(1)
			.ReadFromFolderAsync(folder, CancellationToken.None, progress);

		Assert.Equal(3, all.Count);
		Models.Cfdi nomina = Assert.Single(all, c => c.EsNomina);
		Assert.Equal(Path.Combine(subfolder, "nomina-1.2.xml"), nomina.Path);
		// With RoundDecimals(1), decimals come back with one place, so the daily salary compares
		// as 345.3.
		Assert.Equal(345.3m, nomina.Receptor.SalarioDiarioIntegrado);
		Models.Cfdi egreso = Assert.Single(all, c => c.Comprobante.TipoComprobante == "Egreso");
		Assert.Equal(17.1m, egreso.Comprobante.TipoCambio);
		// ConvertConceptsToUpperCase upper-cases concept descriptions.
		Assert.Equal("DESCUENTO POR PRONTO PAGO", egreso.Conceptos.First().Descripcion);
		// Progress reaches 100, and the last value reported is 0, so the bar is reset after the
		// read.
		Assert.Contains(100, progress.Values);
		Assert.Equal(0, progress.Values[^1]);
	}

	[Fact]
	public async Task Reads_the_related_cfdi_and_the_payment_complement()
	{
		Models.Cfdi egreso = await new StandardCfdiReader(6).ReadCfdiAsync(TestData.CfdiFile("egreso-3.3.xml"), CancellationToken.None);
		// TipoRelacion holds the code and then text, so [..2] keeps only the code.
		Assert.Equal("01", egreso.CfdiRelacionados.TipoRelacion[..2]);
		Assert.Equal("6A0C2B5E-1D3F-4A7B-9C8D-101010101010", Assert.Single(egreso.CfdiRelacionados).UUID);

		Models.Cfdi cfdi = await new StandardCfdiReader(6).ReadCfdiAsync(TestData.CfdiFile("pago-2.0.xml"), CancellationToken.None);
		Assert.Equal("Pago", cfdi.Comprobante.TipoComprobante);
		Assert.Equal("2.0", cfdi.ComplementoPagos.Version);

		Pago pago = Assert.Single(cfdi.ComplementoPagos.Pagos);
		// The payment of 1640 covers the full total of the ingreso fixture.
		Assert.Equal((new DateTime(2024, 3, 25, 11, 0, 0), 1640m, "MXN", "OP-889"), (pago.FechaPago, pago.Monto, pago.MonedaP, pago.NumOperacion));
		Assert.StartsWith("03", pago.FormaDePagoP);
		TrasladoP trasladoP = Assert.Single(pago.ImpuestosP.TrasladosP);
		Assert.Equal(("002", 1500m, 0.16m, 240m), (trasladoP.ImpuestoP, trasladoP.BaseP, trasladoP.TasaOCuotaP, trasladoP.ImporteP));

		DoctoRelacionado docto = Assert.Single(pago.DocumentosRelacionados);
		Assert.Equal(("6A0C2B5E-1D3F-4A7B-9C8D-101010101010", "A", "101", 1), (docto.IdDocumento, docto.Serie, docto.Folio, docto.NumParcialidad));
		// Worked balance: 1640 owed before, 1640 paid, 1640 − 1640 leaves 0 outstanding.
		Assert.Equal((1640m, 1640m, 0m), (docto.ImpSaldoAnt, docto.ImpPagado, docto.ImpSaldoInsoluto));
		// Assert.Single is evaluated first in the tuple, so the [0] index runs only once there is
		// exactly one element.
		Assert.Equal(("002", 240m), (Assert.Single(docto.ImpuestosDR.TrasladosDR).ImpuestoDR, docto.ImpuestosDR.TrasladosDR[0].ImporteDR));
		Assert.Equal(("001", 100m), (Assert.Single(docto.ImpuestosDR.RetencionesDR).ImpuestoDR, docto.ImpuestosDR.RetencionesDR[0].ImporteDR));

		Totales totales = cfdi.ComplementoPagos.Totales;
		// The payment totals mirror the ingreso taxes: 100 of ISR withheld, an IVA 16% base of
		// 1500 with 240 of tax, and 1640 paid. GetTotalPagos must agree with these.
		Assert.Equal((100m, 1500m, 240m, 1640m), (totales.TotalRetencionesISR, totales.TotalTrasladosBaseIVA16, totales.TotalTrasladosImpuestoIVA16, totales.MontoTotalPagos));
		Assert.Equal(1640m, cfdi.ComplementoPagos.GetTotalPagos());
	}

	[Fact]
	public async Task Reads_the_payroll_complement_and_its_three_switches_agree()
	{
		Models.Cfdi cfdi = await new StandardCfdiReader(6).ReadCfdiAsync(TestData.CfdiFile("nomina-1.2.xml"), CancellationToken.None);

		// The three switches are EsNomina, a TipoComprobante of "Nómina" and a non-empty
		// FechaPago. The test name requires them to agree.
		Assert.True(cfdi.EsNomina);
		Assert.Equal("Nómina", cfdi.Comprobante.TipoComprobante);
		Assert.Equal("2024-03-31", cfdi.ComplementoNomina.FechaPago);

		ComplementoNomina nomina = cfdi.ComplementoNomina;
		// These totals match the lists below. Perceptions: 4500 + 0 + 300 + 200 = 5000.
		// Deductions: 150 + 400 = 550. Other payments: the single 0.01.
		Assert.Equal((5000m, 550m, 0.01m, 15m), (nomina.TotalPercepciones, nomina.TotalDeducciones, nomina.TotalOtrosPagos, nomina.NumDiasPagados));
		Assert.Equal(("B5510768108", "XOJI740919MDFDMN09", "P219W"), (cfdi.Emisor.RegistroPatronal, cfdi.Receptor.Curp, cfdi.Receptor.Antiguedad));
		Assert.Equal("02 Sueldos", cfdi.Receptor.TipoRegimen);

		Assert.Equal([("P001", 4500m, 0m), ("P019", 300m, 200m)],
			nomina.Percepciones.ListaPercepciones.Select(p => (p.Clave, p.ImporteGravado, p.ImporteExento)));
		// The overtime hangs off the second perception, P019. Its 500 paid equals that
		// perception's 300 taxed plus 200 exempt.
		HorasExtra horas = Assert.Single(nomina.Percepciones.ListaPercepciones[1].HorasExtra);
		Assert.Equal((2, 4, 500m), (horas.Dias, horas.NumHorasExtra, horas.ImportePagado));

		Assert.Equal([("D001", 150m), ("D002", 400m)], nomina.Deducciones.ListaDeducciones.Select(d => (d.Clave, d.Importe)));
		Assert.Contains("002", nomina.Deducciones.ListaDeducciones[1].TipoDeduccion);
		// The 400 of tax withheld equals the D002 deduction, whose type contains "002".
		Assert.Equal(400m, nomina.Deducciones.TotalImpuestosRetenidos);

		OtroPago otroPago = Assert.Single(nomina.OtrosPagos);
		Assert.Equal(("O002", 0.01m, 0.01m), (otroPago.Clave, otroPago.Importe, otroPago.SubsidioAlEmpleo.SubsidioCausado));
	}

	[Fact]
	public async Task An_xml_that_is_not_a_cfdi_or_not_well_formed_is_refused_naming_the_file()
	{
		string folder = TestData.FolderWith("ingreso-4.0.xml");
		string notCfdi = Path.Combine(folder, "pedido.xml");
		await File.WriteAllTextAsync(notCfdi, "<Pedido Numero=\"1\"/>");

		// A file that is not a CFDI fails the whole folder read instead of being skipped, and the
		// message names that file.
		InvalidDataException ex = await Assert.ThrowsAsync<InvalidDataException>(
			() => new StandardCfdiReader(6).ReadFromFolderAsync(folder, CancellationToken.None));
		Assert.Contains(notCfdi, ex.Message);

		// A new folder holds the truncated file alone, so the single-file read is what fails.
		string broken = Path.Combine(TestData.NewFolder(), "roto.xml");
		await File.WriteAllTextAsync(broken, "<cfdi:Comprobante");
		ex = await Assert.ThrowsAsync<InvalidDataException>(() => new StandardCfdiReader(6).ReadCfdiAsync(broken, CancellationToken.None));
		Assert.Contains(broken, ex.Message);
	}
}
