// Stand-in for the SAT's opinión de cumplimiento page (ptsc32d.clouda.sat.gob.mx), which can't be reached from here,
// served under /opinion/: the login with the e.firma (.cer, the encrypted PKCS#8 .key and its password) opens the key,
// checks that it belongs to the certificate and reads the RFC of the certificate's subject (OID 2.5.4.45); the page it
// leads to downloads, a few seconds after it loads, the opinion PDF of that RFC: "Sentido: POSITIVO", or "NEGATIVO"
// for an RFC listed in the folder's opiniones-negativas.txt (one RFC a line). It is written with PdfSharpCore in DejaVu Sans.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace SatConsultaCfdi;

public static class OpinionCumplimientoServer
{
    public const string NegativeListFile = "opiniones-negativas.txt";
    private const string Root = "/opinion/";
    private const string RfcOid = "2.5.4.45";

    // The RFC of each login, by the folio of its download.
    private static readonly ConcurrentDictionary<string, string> _rfcByFolio = new();

    // PdfSharpCore keeps fonts in shared caches: one document is written at a time.
    private static readonly Lock _pdfLock = new();

    public static void Map(WebApplication app, string cfdiFolder)
    {
        RouteGroupBuilder opinion = app.MapGroup(Root);

        opinion.MapGet("/", () => LoginPage(string.Empty));

        opinion.MapPost("/", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            string rfc;
            try
            {
                rfc = Authenticate(await Read(form.Files["cer"]), await Read(form.Files["key"]), form["password"].ToString());
            }
            catch (CryptographicException ex)
            {
                return LoginPage(ex.Message);
            }

            string folio = Guid.NewGuid().ToString("N");
            _rfcByFolio[folio] = rfc;
            return PortalCfdiServer.Page($"""
                <p>Contribuyente: {WebUtility.HtmlEncode(rfc)}</p>
                <p>Su opinión del cumplimiento de obligaciones fiscales se descargará en unos segundos.</p>
                <script>setTimeout(() => location.href = '{Root}opinion.pdf?folio={folio}', 3000);</script>
                """);
        });

        opinion.MapGet("/opinion.pdf", (string folio) =>
        {
            if (!_rfcByFolio.TryRemove(folio, out string? rfc))
                return Results.NotFound();

            bool negative = ConsultaCfdiServer.ListedLines(cfdiFolder, NegativeListFile).Contains(rfc);
            return Results.File(Pdf(rfc, negative), "application/pdf", $"{rfc} Opinion.pdf");
        });
    }

    private static async Task<byte[]> Read(IFormFile? file)
    {
        if (file is null)
            throw new CryptographicException("Indique el certificado (.cer) y la clave privada (.key).");

        using MemoryStream bytes = new();
        await file.CopyToAsync(bytes);
        return bytes.ToArray();
    }

    /// <summary>The RFC of the certificate whose private key the password opens.</summary>
    private static string Authenticate(byte[] cer, byte[] key, string password)
    {
        using X509Certificate2 certificate = X509CertificateLoader.LoadCertificate(cer);
        using RSA privateKey = RSA.Create();
        try
        {
            privateKey.ImportEncryptedPkcs8PrivateKey(password, key, out _);
        }
        catch (CryptographicException)
        {
            throw new CryptographicException("La contraseña de la clave privada es incorrecta.");
        }

        using RSA? publicKey = certificate.GetRSAPublicKey();
        if (publicKey is null || !publicKey.ExportSubjectPublicKeyInfo().AsSpan().SequenceEqual(privateKey.ExportSubjectPublicKeyInfo()))
            throw new CryptographicException("La clave privada no corresponde al certificado.");

        // The SAT writes "RFC / CURP" (or "RFC / RFC of the representative") in the attribute.
        return certificate.SubjectName.EnumerateRelativeDistinguishedNames()
            .Where(name => name.GetSingleElementType().Value == RfcOid)
            .Select(name => name.GetSingleElementValue()?.Split('/')[0].Trim())
            .FirstOrDefault(rfc => !string.IsNullOrEmpty(rfc))
            ?? throw new CryptographicException("El certificado no tiene RFC.");
    }

    private static byte[] Pdf(string rfc, bool negative)
    {
        lock (_pdfLock)
        {
            using PdfDocument document = new();
            PdfPage page = document.AddPage();
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {
                XFont font = new("DejaVu Sans", 12, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
                string[] lines =
                [
                    "Opinión del cumplimiento de obligaciones fiscales",
                    $"RFC: {rfc}",
                    $"Fecha: {DateTime.Now:dd/MM/yyyy HH:mm}",
                    $"Sentido: {(negative ? "NEGATIVO" : "POSITIVO")}",
                ];
                for (int i = 0; i < lines.Length; i++)
                    graphics.DrawString(lines[i], font, XBrushes.Black, 60, 80 + i * 24);
            }

            using MemoryStream stream = new();
            document.Save(stream, false);
            return stream.ToArray();
        }
    }

    private static IResult LoginPage(string error)
        => PortalCfdiServer.Page($"""
            <h1>Opinión del cumplimiento de obligaciones fiscales</h1>
            <button type="button" onclick="document.getElementById('efirma').hidden = false">e.firma</button>
            {(error.Length > 0 ? $"<p id=\"msgError\">{WebUtility.HtmlEncode(error)}</p>" : string.Empty)}
            <form id="efirma" method="post" action="{Root}" enctype="multipart/form-data"{(error.Length > 0 ? string.Empty : " hidden")}>
              <p>Certificado (.cer) <input type="file" name="cer" accept=".cer"></p>
              <p>Clave privada (.key) <input type="file" name="key" accept=".key"></p>
              <p>Contraseña de clave privada <input type="password" name="password"></p>
              <input type="submit" value="Enviar">
            </form>
            """);
}
