// Stand-in for the maker's DraleFen.JDescargaCfdi.WebServiceSat: the four parts of the SAT's mass-download web
// service. The SAT can't be had, so they play it on this machine: the CFDI come from the XML files of the folder that
// JCFDI_WEBSERVICE_SAT_FOLDER names, and the requests are recorded in its "Solicitudes" subfolder. The addresses
// and actions of the real service are kept and not called.
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Xml.Linq;
using DraleFen.JDescarga.Domain.Entities;

namespace DraleFen.JDescargaCfdi.WebServiceSat;

/// <summary>
/// A request is answered at once from the local folder: Check reports it finished, or rejected when
/// nothing matches, on its first call, while the SAT first reports a request as accepted or in
/// process; Authenticate only opens the PFX and compares its RFC, with no token requested or handed
/// back.
/// </summary>
internal static class LocalService
{
    public const int AllowedDownloads = 3;

    public static string Folder => Environment.GetEnvironmentVariable("JCFDI_WEBSERVICE_SAT_FOLDER")
        ?? throw new InvalidOperationException("El servicio web del SAT no está disponible: indique la carpeta de CFDI en JCFDI_WEBSERVICE_SAT_FOLDER.");

    public static string RequestFile(string requestId)
        => Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "Solicitudes")).FullName, requestId.ToUpperInvariant() + ".json");
}

/// <summary>A recorded request and the downloads of its packages.</summary>
internal sealed class RecordedRequest
{
    public string RequestId { get; set; } = string.Empty;
    public string Rfc { get; set; } = string.Empty;
    public bool Sent { get; set; }
    public DateTime InitialDate { get; set; }
    public DateTime FinalDate { get; set; }
    public bool Metadata { get; set; }
    public Dictionary<string, int> Downloads { get; set; } = [];

    public static RecordedRequest? Load(string requestId)
    {
        string file = LocalService.RequestFile(requestId);
        return File.Exists(file) ? JsonSerializer.Deserialize<RecordedRequest>(File.ReadAllText(file)) : null;
    }

    public void Save() => File.WriteAllText(LocalService.RequestFile(RequestId), JsonSerializer.Serialize(this));

    /// <summary>The packages of the request: up to 200 CFDI each, named "&lt;request id&gt;_NN".</summary>
    public List<List<(string Path, XElement Cfdi)>> Packages() => MatchingCfdi().Chunk(200).Select(chunk => chunk.ToList()).ToList();

    /// <summary>The CFDI of the folder issued (Sent) or received by the RFC, issued within the dates.</summary>
    public List<(string Path, XElement Cfdi)> MatchingCfdi()
    {
        List<(string, XElement)> found = [];
        foreach (string file in Directory.EnumerateFiles(LocalService.Folder, "*.xml", SearchOption.AllDirectories))
        {
            XElement root;
            try
            {
                root = XDocument.Load(file).Root!;
            }
            catch (System.Xml.XmlException)
            {
                continue;
            }

            string? rfc = root.Elements().FirstOrDefault(e => e.Name.LocalName == (Sent ? "Emisor" : "Receptor"))?.Attribute("Rfc")?.Value;
            if (root.Name.LocalName == "Comprobante"
                && string.Equals(rfc, Rfc, StringComparison.OrdinalIgnoreCase)
                && DateTime.TryParse(root.Attribute("Fecha")?.Value, out DateTime date)
                && date >= InitialDate && date <= FinalDate)
            {
                found.Add((file, root));
            }
        }

        return found;
    }
}

public class Authenticator(string url, string soapAction)
{
    public string Url { get; } = url;

    public string SoapAction { get; } = soapAction;

    /// <summary>Opens the e.firma (PFX) with its password; it must belong to the applicant.</summary>
    internal void Authenticate(DownloadParameters parameters)
    {
        X509Certificate2 certificate;
        try
        {
            certificate = X509CertificateLoader.LoadPkcs12FromFile(parameters.PfxPath, parameters.PrivateKeyPassword);
        }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or IOException or UnauthorizedAccessException)
        {
            throw new InvalidOperationException("No fue posible autenticarse: el archivo .pfx o su contraseña no son válidos.", ex);
        }

        using (certificate)
        {
            // The SAT puts "RFC / CURP" in the subject's x500UniqueIdentifier (2.5.4.45).
            string rfc = certificate.SubjectName.EnumerateRelativeDistinguishedNames()
                .FirstOrDefault(name => !name.HasMultipleElements && name.GetSingleElementType().Value == "2.5.4.45")?
                .GetSingleElementValue()?.Split('/')[0].Trim() ?? string.Empty;

            if (!string.Equals(rfc, parameters.ApplicantRfc, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"No fue posible autenticarse: el certificado no pertenece al RFC solicitante {parameters.ApplicantRfc}.");
        }
    }
}

public class DownloadRequester(string url, string actionEmitidos, string actionRecibidos)
{
    public string Url { get; } = url;

    public string ActionEmitidos { get; } = actionEmitidos;

    public string ActionRecibidos { get; } = actionRecibidos;

    internal RecordedRequest Request(DownloadParameters parameters)
    {
        bool sent = parameters.SentOrReceived == "Enviados" || !string.IsNullOrEmpty(parameters.IssuerRfc);
        if (!DateTime.TryParse(parameters.InitialDate, out DateTime initialDate)
            || !DateTime.TryParse(parameters.FinalDate, out DateTime finalDate)
            || initialDate > finalDate)
        {
            throw new InvalidOperationException("Solicitud rechazada: el periodo de la solicitud no es válido.");
        }

        RecordedRequest request = new()
        {
            RequestId = Guid.NewGuid().ToString().ToUpperInvariant(),
            Rfc = sent ? (parameters.IssuerRfc.Length > 0 ? parameters.IssuerRfc : parameters.ApplicantRfc)
                : (parameters.ReceiverRfc.Length > 0 ? parameters.ReceiverRfc : parameters.ApplicantRfc),
            Sent = sent,
            InitialDate = initialDate,
            FinalDate = finalDate,
            Metadata = parameters.RequestType == DownloadParameters.DownloadRequestType.Metadata,
        };
        request.Save();
        return request;
    }
}

public class DownloadRequestChecker(string url, string action)
{
    public string Url { get; } = url;

    public string Action { get; } = action;

    /// <summary>The state of a recorded request: finished with its packages, or rejected when no CFDI match it.</summary>
    internal RequestValidation Check(string requestId)
    {
        RecordedRequest request = RecordedRequest.Load(requestId)
            ?? throw new InvalidOperationException($"La solicitud {requestId} no existe.");

        List<List<(string Path, XElement Cfdi)>> packages = request.Packages();
        bool found = packages.Count > 0;

        return new RequestValidation
        {
            RequestId = requestId,
            StatusCode = 5000,
            RequestStatus = found ? 3 : 5,
            RequestStatusCode = found ? 5000 : 5004,
            Message = "Solicitud Aceptada",
            DownloadCount = packages.Sum(package => package.Count),
            DownloadPackages = packages.Select((_, i) => new DownloadPackage { PackageId = $"{request.RequestId}_{i + 1:00}" }).ToList(),
        };
    }
}

public class RequestDownloader(string url, string action)
{
    public string Url { get; } = url;

    public string Action { get; } = action;

    /// <summary>The base64 of the zip of a package, or "" once it is not available.</summary>
    internal string Download(string packageId)
    {
        int separator = packageId.LastIndexOf('_');
        RecordedRequest? request = separator > 0 ? RecordedRequest.Load(packageId[..separator]) : null;
        if (request is null || !int.TryParse(packageId[(separator + 1)..], out int number))
            return string.Empty;

        List<List<(string Path, XElement Cfdi)>> packages = request.Packages();
        string key = packageId.ToUpperInvariant();
        if (number < 1 || number > packages.Count || request.Downloads.GetValueOrDefault(key) >= LocalService.AllowedDownloads)
            return string.Empty;

        request.Downloads[key] = request.Downloads.GetValueOrDefault(key) + 1;
        request.Save();

        using MemoryStream zip = new();
        using (ZipArchive archive = new(zip, ZipArchiveMode.Create, leaveOpen: true))
        {
            if (request.Metadata)
            {
                using StreamWriter writer = new(archive.CreateEntry(key + ".txt").Open());
                writer.WriteLine("Uuid~RfcEmisor~NombreEmisor~RfcReceptor~NombreReceptor~RfcPac~FechaEmision~FechaCertificacionSat~Monto~EfectoComprobante~Estatus~FechaCancelacion");
                foreach ((string _, XElement cfdi) in packages[number - 1])
                    writer.WriteLine(MetadataLine(cfdi));
            }
            else
            {
                foreach ((string path, XElement _) in packages[number - 1])
                    archive.CreateEntryFromFile(path, Path.GetFileName(path));
            }
        }

        return Convert.ToBase64String(zip.ToArray());
    }

    private static string MetadataLine(XElement cfdi)
    {
        XElement? emisor = cfdi.Elements().FirstOrDefault(e => e.Name.LocalName == "Emisor");
        XElement? receptor = cfdi.Elements().FirstOrDefault(e => e.Name.LocalName == "Receptor");
        XElement? timbre = cfdi.Descendants().FirstOrDefault(e => e.Name.LocalName == "TimbreFiscalDigital");
        // Estatus is always written as 1 and FechaCancelacion left empty, whatever the CFDI's
        // state, whereas the SAT's metadata marks cancelled CFDI and gives their cancellation
        // date.
        return string.Join('~',
            timbre?.Attribute("UUID")?.Value, emisor?.Attribute("Rfc")?.Value, emisor?.Attribute("Nombre")?.Value,
            receptor?.Attribute("Rfc")?.Value, receptor?.Attribute("Nombre")?.Value, timbre?.Attribute("RfcProvCertif")?.Value,
            cfdi.Attribute("Fecha")?.Value, timbre?.Attribute("FechaTimbrado")?.Value, cfdi.Attribute("Total")?.Value,
            cfdi.Attribute("TipoDeComprobante")?.Value, "1", "");
    }
}
