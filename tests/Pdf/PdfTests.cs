/*
 * Tests that drive PdfCreator's staged builder and PdfGenerator over fixture CFDI XML files, then
 * check the output file names and the text PdfPig extracts from each PDF. Every test writes into a
 * fresh folder from TestData.NewFolder, so file counts never mix between tests. Name rebuilds the
 * expected file name, and Text flattens a PDF into one searchable string.
 */
using DraleFen.JLectorCfdi.Pdf;
using UglyToad.PdfPig;

namespace DraleFen.JLectorCfdi.Tests.Pdf;

public class PdfTests
{
	private const string IngresoUuid = "6A0C2B5E-1D3F-4A7B-9C8D-101010101010";

	/// <summary>
	/// The name is issuer RFC, receptor RFC, "F-" plus folio, the total with thousands separator
	/// and two decimals, and the UUID, joined by " - ". Under en-US, Name("101", 1640m,
	/// IngresoUuid) gives "EKU9003173C9 - URE180429TM6 - F-101 - 1,640.00 - 6A0C2B5E-…".
	/// </summary>
	private static string Name(string folio, decimal total, string uuid, string receptor = "URE180429TM6")
		=> $"EKU9003173C9 - {receptor} - F-{folio} - {total:#,##0.00} - {uuid}";

	/// <summary>
	/// Words from every page are joined with single spaces, so a phrase such as "Total: 1,640.00"
	/// only matches if its words come out consecutively in extraction order.
	/// </summary>
	private static string Text(string pdf)
	{
		using PdfDocument document = PdfDocument.Open(pdf);
		return string.Join(" ", document.GetPages().SelectMany(page => page.GetWords()).Select(word => word.Text));
	}

	[Fact]
	public async Task A_folder_gives_one_pdf_per_cfdi_with_its_xml_beside_it()
	{
		string xmlFolder = TestData.FolderWith("ingreso-4.0.xml", "egreso-3.3.xml", "pago-2.0.xml", "nomina-1.2.xml");
		string pdfFolder = TestData.NewFolder();

		// CopyXml(true) places each source XML beside its PDF under the PDF's own name, as checked
		// at the end of the test.
		IParametersSelectionStage creator = PdfCreator.Create().CreateFromFolder(xmlFolder, pdfFolder).CopyXml(true);
		Assert.Equal(4, (await creator.ReadCfdisAsync()).Count);
		await creator.RunAsync();

		string ingreso = Name("101", 1640m, IngresoUuid);
		// Both lists are ordered so the check ignores directory listing order. The payment's name
		// carries a total of 0, and the payroll's carries its own receptor RFC.
		Assert.Equal(
			new[] { ingreso, Name("7", 1634m, "7B1D3C6F-2E4A-4B8C-8D9E-202020202020"), Name("55", 0m, "8C2E4D70-3F5B-4C9D-9EAF-303030303030"),
				Name("12", 4450.01m, "9D3F5E81-4A6C-4DAE-AFB0-404040404040", "XOJI740919U48") }.Order(),
			Directory.GetFiles(pdfFolder, "*.pdf").Select(Path.GetFileNameWithoutExtension).Order()!);
		Assert.Equal(File.ReadAllText(TestData.CfdiFile("ingreso-4.0.xml")), File.ReadAllText(Path.Combine(pdfFolder, ingreso + ".xml")));
		Assert.Equal(4, Directory.GetFiles(pdfFolder, "*.xml").Length);
	}

	[Fact]
	public async Task One_file_gives_a_pdf_with_the_parties_uuid_concepts_and_total()
	{
		string pdfFolder = TestData.NewFolder();

		// No CopyXml call, so the single-file assertion below expects only the PDF in the folder.
		await PdfCreator.Create().CreateFromFile(TestData.CfdiFile("ingreso-4.0.xml"), pdfFolder).RunAsync();

		string pdf = Assert.Single(Directory.GetFiles(pdfFolder));
		Assert.Equal(Name("101", 1640m, IngresoUuid) + ".pdf", Path.GetFileName(pdf));
		string text = Text(pdf);
		Assert.Contains("EKU9003173C9", text);
		Assert.Contains("URE180429TM6", text);
		Assert.Contains(IngresoUuid, text);
		Assert.Contains("Servicio de consultoría", text);
		Assert.Contains("Licencia de software", text);
		Assert.Contains($"Total: {1640m:#,##0.00}", text);
		// Page counter of a one-page document.
		Assert.Contains("1/1", text);
	}

	[Fact]
	public async Task A_folio_with_a_slash_stays_in_the_folder_and_each_withholding_rate_has_its_line()
	{
		string xml = Path.Combine(TestData.NewFolder(), "ingreso.xml");
		// Both Replace calls need an exact text match, including the "\n" and indentation;
		// otherwise the file is written unchanged. The second adds a 1.25% ISR withholding of 6.25
		// on a base of 500.
		File.WriteAllText(xml, File.ReadAllText(TestData.CfdiFile("ingreso-4.0.xml")).Replace("Folio=\"101\"", "Folio=\"A/101\"").Replace(
			"Importe=\"80.00\"/>\n        </cfdi:Traslados>",
			"Importe=\"80.00\"/>\n        </cfdi:Traslados><cfdi:Retenciones><cfdi:Retencion Base=\"500.00\" Impuesto=\"001\" TipoFactor=\"Tasa\" TasaOCuota=\"0.012500\" Importe=\"6.25\"/></cfdi:Retenciones>"));
		string pdfFolder = TestData.NewFolder();

		await PdfCreator.Create().CreateFromFile(xml, pdfFolder).RunAsync();

		string pdf = Assert.Single(Directory.GetFiles(pdfFolder));
		// The slash becomes an underscore, so the PDF lands in pdfFolder instead of a subfolder.
		Assert.Equal(Name("A_101", 1640m, IngresoUuid) + ".pdf", Path.GetFileName(pdf));
		string text = Text(pdf);
		Assert.Contains($"ISR 10%: {100m:#,##0.00}", text);
		// The rate format "#,##0.##" drops trailing zeros, so 1.25m prints "1.25", while the 10%
		// line above prints "10".
		Assert.Contains($"ISR {1.25m:#,##0.##}%: {6.25m:#,##0.00}", text);
	}

	[Fact]
	public async Task Payment_and_payroll_pdfs_show_their_complements()
	{
		string pdfFolder = TestData.NewFolder();
		IPathSelectionStage pagoCreator = PdfCreator.Create(), nominaCreator = PdfCreator.Create();
		await pagoCreator.CreateFromFile(TestData.CfdiFile("pago-2.0.xml"), pdfFolder).RunAsync();
		await nominaCreator.CreateFromFile(TestData.CfdiFile("nomina-1.2.xml"), pdfFolder).RunAsync();

		// The outputs are told apart by the folio fragment in their file names: F-55 for the
		// payment and F-12 for the payroll.
		string pago = Text(Directory.GetFiles(pdfFolder, "*F-55*").Single());
		Assert.Contains("Complemento de Pagos", pago);
		Assert.Contains("OP-889", pago);
		// The payment lists the ingreso as its related document, with its 1,640.00 amount.
		Assert.Contains(IngresoUuid, pago);
		Assert.Contains($"{1640m:#,##0.00}", pago);

		string nomina = Text(Directory.GetFiles(pdfFolder, "*F-12*").Single());
		Assert.Contains("Complemento de Nómina", nomina);
		Assert.Contains("XOJI740919MDFDMN09", nomina);
		Assert.Contains("Sueldo", nomina);
		Assert.Contains("IMSS", nomina);
		Assert.Contains("Subsidio para el empleo", nomina);
		Assert.Contains("|2024-03-31T08:05:00|", nomina);
	}

	[Fact]
	public async Task The_generator_writes_a_folder_of_pdfs_and_copies_the_xml_named_by_uuid()
	{
		string xmlFolder = TestData.FolderWith("egreso-3.3.xml");
		// Named by its UUID, this copy is the only XML the generator puts beside a PDF.
		File.Copy(TestData.CfdiFile("ingreso-4.0.xml"), Path.Combine(xmlFolder, IngresoUuid + ".xml"));
		// Named by the egreso's folio, not by a UUID: no PDF gets it beside it.
		File.Copy(TestData.CfdiFile("pago-2.0.xml"), Path.Combine(xmlFolder, "F-7.xml"));
		string pdfFolder = TestData.NewFolder();

		await new PdfGenerator(xmlFolder, pdfFolder).CopyXml().GeneratePdfAsync();

		Assert.Equal(3, Directory.GetFiles(pdfFolder, "*.pdf").Length);
		// egreso-3.3.xml and F-7.xml are not copied; only the UUID-named ingreso is, renamed to
		// its PDF's name.
		Assert.Equal([Path.Combine(pdfFolder, Name("101", 1640m, IngresoUuid) + ".xml")], Directory.GetFiles(pdfFolder, "*.xml"));
		string egreso = Text(Directory.GetFiles(pdfFolder, "*F-7*.pdf").Single());
		Assert.Contains("Descuento por pronto pago", egreso);
		Assert.Contains("|2024-03-20T09:01:10|", egreso);
	}
}
