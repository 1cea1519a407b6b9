// Stand-in for the SAT's CFDI status service: it answers the SOAP "Consulta" that ConsultorEstatus posts
// from the CFDI XML files of a folder, read once when it starts. A CFDI is found when its UUID, issuer and receiver RFC and total match
// the request; it is "Cancelado" when its UUID is listed in the folder's cancelados.txt (one UUID a line),
// else "Vigente"; an unknown one gets CodigoEstatus 602. The same start serves the stand-ins of the SAT's CFDI portal
// (PortalCfdiServer) and opinión de cumplimiento page (OpinionCumplimientoServer).
using System.Globalization;
using System.Security;
using System.Xml.Linq;

namespace SatConsultaCfdi;

public static class ConsultaCfdiServer
{
    public const string CancelledListFile = "cancelados.txt";

    public static WebApplication Create(int port, string cfdiFolder)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();

        Dictionary<string, XElement> cfdiByUuid = ReadCfdi(cfdiFolder);
        WebApplication app = builder.Build();
        app.MapPost("/ConsultaCFDIService.svc", async (HttpRequest request) =>
        {
            using StreamReader reader = new(request.Body);
            string answer = Answer(await reader.ReadToEndAsync(), cfdiFolder, cfdiByUuid);
            return Results.Content(answer, "text/xml; charset=utf-8");
        });
        PortalCfdiServer.Map(app, cfdiFolder, cfdiByUuid);
        OpinionCumplimientoServer.Map(app, cfdiFolder);

        return app;
    }

    private static string Answer(string soapRequest, string cfdiFolder, Dictionary<string, XElement> cfdiByUuid)
    {
        string expresion = XDocument.Parse(soapRequest).Descendants()
            .First(e => e.Name.LocalName == "expresionImpresa").Value.Trim().TrimStart('?');

        // The client writes '&' inside an RFC as "&amp;".
        Dictionary<string, string> values = expresion.Replace("&amp;", "\u0001").Split('&')
            .Select(pair => pair.Split('=', 2))
            .Where(pair => pair.Length == 2)
            .ToDictionary(pair => pair[0], pair => pair[1].Replace('\u0001', '&'));

        XElement? cfdi = Find(cfdiByUuid, values);
        if (cfdi is null)
            return Envelope("N - 602: Comprobante no encontrado.", "", "No Encontrado", "", "");

        bool cancelled = ListedLines(cfdiFolder, CancelledListFile).Contains(values["id"]);

        // Issued income above $1,000 needs the receiver's acceptance to be cancelled.
        bool withAcceptance = cfdi.Attribute("TipoDeComprobante")?.Value == "I" && Total(cfdi) > 1000;

        return Envelope(
            "S - Comprobante obtenido satisfactoriamente.",
            withAcceptance ? "Cancelable con aceptación" : "Cancelable sin aceptación",
            cancelled ? "Cancelado" : "Vigente",
            !cancelled ? "" : withAcceptance ? "Cancelado\u00A0con\u00A0aceptación" : "Cancelado sin aceptación",
            "200");
    }

    /// <summary>The lines of a list of the folder (cancelados.txt, opiniones-negativas.txt), read on each request.</summary>
    internal static HashSet<string> ListedLines(string cfdiFolder, string listFile)
    {
        string list = Path.Combine(cfdiFolder, listFile);
        return new(File.Exists(list) ? File.ReadLines(list).Select(line => line.Trim()) : [], StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The CFDI of the folder by the UUID of their stamp, each with its file as base URI.</summary>
    private static Dictionary<string, XElement> ReadCfdi(string cfdiFolder)
    {
        Dictionary<string, XElement> cfdiByUuid = new(StringComparer.OrdinalIgnoreCase);
        foreach (string file in Directory.EnumerateFiles(cfdiFolder, "*.xml", SearchOption.AllDirectories))
        {
            XElement root;
            try
            {
                root = XDocument.Load(file, LoadOptions.SetBaseUri).Root!;
            }
            catch (System.Xml.XmlException)
            {
                continue;
            }

            string? uuid = root.Descendants().FirstOrDefault(e => e.Name.LocalName == "TimbreFiscalDigital")?.Attribute("UUID")?.Value;
            if (uuid is not null)
                cfdiByUuid[uuid] = root;
        }

        return cfdiByUuid;
    }

    private static XElement? Find(Dictionary<string, XElement> cfdiByUuid, Dictionary<string, string> values)
    {
        if (!cfdiByUuid.TryGetValue(values.GetValueOrDefault("id") ?? string.Empty, out XElement? root))
            return null;

        return Rfc(root, "Emisor") == values.GetValueOrDefault("re")
            && Rfc(root, "Receptor") == values.GetValueOrDefault("rr")
            // The client writes the total in its culture, whose decimal separator may be a comma.
            && decimal.TryParse(values.GetValueOrDefault("tt")?.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal total)
            && total == Total(root)
            ? root
            : null;
    }

    internal static string? Rfc(XElement cfdi, string party)
        => cfdi.Elements().FirstOrDefault(e => e.Name.LocalName == party)?.Attribute("Rfc")?.Value;

    internal static decimal Total(XElement cfdi)
        => decimal.Parse(cfdi.Attribute("Total")?.Value ?? "0", CultureInfo.InvariantCulture);

    private static string Envelope(string codigoEstatus, string esCancelable, string estado, string estatusCancelacion, string validacionEfos)
        => $"""
            <s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/">
              <s:Body>
                <ConsultaResponse xmlns="http://tempuri.org/">
                  <ConsultaResult xmlns:a="http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio">
                    <a:CodigoEstatus>{SecurityElement.Escape(codigoEstatus)}</a:CodigoEstatus>
                    <a:EsCancelable>{esCancelable}</a:EsCancelable>
                    <a:Estado>{estado}</a:Estado>
                    <a:EstatusCancelacion>{estatusCancelacion}</a:EstatusCancelacion>
                    <a:ValidacionEFOS>{validacionEfos}</a:ValidacionEFOS>
                  </ConsultaResult>
                </ConsultaResponse>
              </s:Body>
            </s:Envelope>
            """;
}
