using System.Net;
using System.Net.Sockets;
using DraleFen.JLectorCfdi.CfdiStatus;
using Microsoft.AspNetCore.Builder;
using SatConsultaCfdi;

namespace DraleFen.JLectorCfdi.Tests.CfdiStatus;

// The SAT can't be reached from here: the check goes to the stand-in of its status service.
public class ConsultorEstatusTests : IAsyncLifetime
{
	private readonly string _satFolder = TestData.FolderWith("ingreso-4.0.xml", "egreso-3.3.xml");
	private WebApplication? _sat;

	public async Task InitializeAsync()
	{
		// Port 0 lets the operating system pick a free port. The listener is stopped at once so
		// the server can bind that port.
		TcpListener listener = new(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();

		await File.WriteAllTextAsync(Path.Combine(_satFolder, ConsultaCfdiServer.CancelledListFile), "7B1D3C6F-2E4A-4B8C-8D9E-202020202020\n");
		_sat = ConsultaCfdiServer.Create(port, _satFolder);
		await _sat.StartAsync();
		// The variable is process-wide and is set before any check runs, so ConsultorEstatus sends
		// its requests to this server.
		Environment.SetEnvironmentVariable("JCFDI_SAT_CONSULTA_URL", $"http://127.0.0.1:{port}/ConsultaCFDIService.svc");
	}

	public async Task DisposeAsync() => await _sat!.DisposeAsync();

	[Fact]
	public async Task Known_cancelled_and_unknown_cfdi_get_their_status()
	{
		List<Models.Cfdi> cfdis = await new StandardCfdiReader(6).ReadFromFolderAsync(TestData.CfdiFolder, CancellationToken.None);
		ProgressRecorder progress = new();

		await ConsultorEstatus.CheckCollectionStatusAsync(cfdis, CancellationToken.None, progress);

		Models.Cfdi ingreso = cfdis.Single(c => c.Comprobante.TipoComprobante == "Ingreso");
		Assert.Equal(("Vigente", "Cancelable con aceptación", ""), (ingreso.Estatus, ingreso.EsCancelable, ingreso.EstatusCancelacion));
		Assert.StartsWith("200: No se encontró", ingreso.ValidacionEFOS);

		Models.Cfdi egreso = cfdis.Single(c => c.Comprobante.TipoComprobante == "Egreso");
		Assert.Equal(("Cancelado", "Cancelable sin aceptación", "Cancelado sin aceptación"), (egreso.Estatus, egreso.EsCancelable, egreso.EstatusCancelacion));

		Models.Cfdi pago = cfdis.Single(c => c.Comprobante.TipoComprobante == "Pago");
		// An unknown CFDI gets "No Encontrado" and an empty EFOS result.
		Assert.Equal(("No Encontrado", ""), (pago.Estatus, pago.ValidacionEFOS));
		Assert.Contains(100, progress.Values);
		Assert.Equal(0, progress.Values[^1]);
	}

	[Fact]
	public async Task The_progress_of_many_parallel_checks_rises_to_100()
	{
		List<Models.Cfdi> cfdis = await new StandardCfdiReader(6).ReadFromFolderAsync(TestData.CfdiFolder, CancellationToken.None);
		// Repeat yields the same list 2500 times, so the same Cfdi objects are checked many times
		// over.
		cfdis = [.. Enumerable.Repeat(cfdis, 2500).SelectMany(c => c)];
		ProgressRecorder progress = new();

		await ConsultorEstatus.CheckCollectionStatusAsync(cfdis, CancellationToken.None, progress);

		// One progress report per CFDI plus a final one, the reset to 0 seen in the first test.
		Assert.Equal(cfdis.Count + 1, progress.Values.Count);
		// Apart from that final reset, the reported values never go down, even though the checks
		// run in parallel.
		Assert.Equal(progress.Values.SkipLast(1).Order(), progress.Values.SkipLast(1));
		Assert.Equal(100, progress.Values[^2]);
	}
}
