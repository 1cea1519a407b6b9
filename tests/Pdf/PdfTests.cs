using DraleFen.JLectorCfdi.Pdf;
using UglyToad.PdfPig;

namespace DraleFen.JLectorCfdi.Tests.Pdf;

public class PdfTests
{
	private const string IngresoUuid = "6A0C2B5E-1D3F-4A7B-9C8D-101010101010";

	private static string Name(string folio, decimal total, string uuid, string receptor = "URE180429TM6")
		=> $"EKU9003173C9 - {receptor} - F-{folio} - {total:#,##0.00} - {uuid}";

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

		IParametersSelectionStage creator = PdfCreator.Create().CreateFromFolder(xmlFolder, pdfFolder).CopyXml(true);
		Assert.Equal(4, (await creator.ReadCfdisAsync()).Count);
		await creator.RunAsync();

		string ingreso = Name("101", 1640m, IngresoUuid);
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
		Assert.Contains("1/1", text);
	}

	[Fact]
	public async Task Payment_and_payroll_pdfs_show_their_complements()
	{
		string pdfFolder = TestData.NewFolder();
		await PdfCreator.Create().CreateFromFile(TestData.CfdiFile("pago-2.0.xml"), pdfFolder).RunAsync();
		await PdfCreator.Create().CreateFromFile(TestData.CfdiFile("nomina-1.2.xml"), pdfFolder).RunAsync();

		string pago = Text(Directory.GetFiles(pdfFolder, "*F-55*").Single());
		Assert.Contains("Complemento de Pagos", pago);
		Assert.Contains("OP-889", pago);
		Assert.Contains(IngresoUuid, pago);
		Assert.Contains($"{1640m:#,##0.00}", pago);

		string nomina = Text(Directory.GetFiles(pdfFolder, "*F-12*").Single());
		Assert.Contains("Complemento de Nómina", nomina);
		Assert.Contains("XOJI740919MDFDMN09", nomina);
		Assert.Contains("Sueldo", nomina);
		Assert.Contains("IMSS", nomina);
		Assert.Contains("Subsidio para el empleo", nomina);
	}

	[Fact]
	public async Task The_generator_writes_a_folder_of_pdfs_and_copies_the_xml_named_by_uuid()
	{
		string xmlFolder = TestData.FolderWith("egreso-3.3.xml");
		File.Copy(TestData.CfdiFile("ingreso-4.0.xml"), Path.Combine(xmlFolder, IngresoUuid + ".xml"));
		string pdfFolder = TestData.NewFolder();

		await new PdfGenerator(xmlFolder, pdfFolder).CopyXml().GeneratePdfAsync();

		Assert.Equal(2, Directory.GetFiles(pdfFolder, "*.pdf").Length);
		Assert.True(File.Exists(Path.Combine(pdfFolder, Name("101", 1640m, IngresoUuid) + ".xml")));
		Assert.Contains("Descuento por pronto pago", Text(Directory.GetFiles(pdfFolder, "*F-7*.pdf").Single()));
	}
}
