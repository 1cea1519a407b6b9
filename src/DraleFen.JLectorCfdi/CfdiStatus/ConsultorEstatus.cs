/*
 * Queries the SAT CFDI status web service and writes the returned fields back onto each Cfdi
 * object. CheckCollectionStatusAsync spreads the list over up to 300 parallel workers. Each worker
 * runs TryToGetStatusAsync, which calls GetStatusAsync again after growing delays. GetStatusAsync
 * builds a SOAP envelope with BuildRequestXML, posts it through a single HttpClient created lazily
 * and shared by every call, and parses the reply. The Cfdi objects are changed in place.
 */
using DraleFen.JLectorCfdi.Models;
using Microsoft.Extensions.Http.Resilience;
using Polly;
using System.Net;

namespace DraleFen.JLectorCfdi.CfdiStatus;

public class ConsultorEstatus
{
    private const string _urlConsultaCFDI = "https://consultaqr.facturaelectronica.sat.gob.mx/ConsultaCFDIService.svc";

    /// <summary>
    /// The client is created once, on first use and thread-safely, so all requests share one
    /// connection pool. Connections are recycled after 15 minutes, each server gets up to 300
    /// connections to match the parallelism, and each request times out after 120 seconds.
    /// </summary>
    private static readonly Lazy<HttpClient> _internalHttpClient = new(() =>
    {
        // The resilience handler wraps the socket handler, so transient HTTP failures get up to 3
        // more attempts with exponentially growing delays before GetStatusAsync sees them.
        ResiliencePipeline<HttpResponseMessage> pipeline = new ResiliencePipelineBuilder<HttpResponseMessage>()
        .AddRetry(new HttpRetryStrategyOptions
        {
            BackoffType = DelayBackoffType.Exponential,
            MaxRetryAttempts = 3
        })
        .Build();

        SocketsHttpHandler socketHandler = new()
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(15),
            MaxConnectionsPerServer = 300,
            AutomaticDecompression = DecompressionMethods.All
        };

        ResilienceHandler resilienceHandler = new(pipeline)
        {
            InnerHandler = socketHandler
        };

        HttpClient client = new(resilienceHandler)
        {
            Timeout = TimeSpan.FromSeconds(120)
        };

        return client;
    }, LazyThreadSafetyMode.ExecutionAndPublication);

    private static HttpClient Instance => _internalHttpClient.Value;

    /// <summary>
    /// Returns at once on null or empty input. Progress is a whole-number percentage: with 8 items,
    /// the 3rd completion gives 37.5, which rounds away from zero to 38.
    /// </summary>
    public static async Task CheckCollectionStatusAsync(List<Cfdi> cfdis, CancellationToken token, IProgress<double>? progress = null)
    {
        if (cfdis == null || cfdis.Count == 0)
        {
            return;
        }

        int actualProgress = 0;
        int totalTasks = cfdis.Count;
        ParallelOptions options = new()
        {
            MaxDegreeOfParallelism = 300,
            CancellationToken = token
        };

        await Parallel.ForEachAsync(cfdis, options, async (cfdi, ct) =>
        {
            await TryToGetStatusAsync(cfdi, token);
            // The shared counter is incremented and reported under a lock, so concurrent
            // completions neither lose increments nor interleave their reports.
            lock (options)
                progress?.Report(Math.Round((double)++actualProgress / totalTasks * 100, MidpointRounding.AwayFromZero));

        });

        // Reports 0 after every item has finished, resetting the progress display.
        progress?.Report(0);
    }

    /// <summary>
    /// Makes up to 3 attempts. After a thrown error or an intermittency status, it waits 5, 10,
    /// then 15 seconds (5 times the attempt number) before going on. Cancellation ends the loop.
    /// Other exceptions are swallowed, so the Cfdi keeps whatever the last attempt left on it.
    /// </summary>
    private static async Task TryToGetStatusAsync(Cfdi cfdi, CancellationToken token)
    {
        int secondsToRetry = 5;
        for (int i = 1; i <= 3; i++)
        {
            try
            {
                await GetStatusAsync(cfdi, token);
                // This must match exactly the text GetStatusAsync writes for an empty reply and
                // for code 601.
                if (cfdi.Estatus == "Intermitencia en el servicio (SAT), intente más tarde")
                {
                    await Task.Delay(TimeSpan.FromSeconds(secondsToRetry * i), token);
                    continue;
                }
                break;
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                await Task.Delay(TimeSpan.FromSeconds(secondsToRetry * i), token);
            }
        }
    }

    /// <summary>
    /// Handles one Cfdi. Null returns quietly, and cancellation throws before anything is sent.
    /// Transport errors and XML parse errors propagate, and TryToGetStatusAsync catches them to
    /// retry.
    /// </summary>
    public static async Task GetStatusAsync(Cfdi cfdi, CancellationToken token)
    {
        if (cfdi == null)
        {
            return;
        }

        token.ThrowIfCancellationRequested();

        using StringContent request = new(BuildRequestXML(cfdi), System.Text.Encoding.UTF8, "text/xml");
        // SOAP 1.1 services dispatch on this header, which names the Consulta operation.
        request.Headers.Add("SOAPAction", "http://tempuri.org/IConsultaCFDIService/Consulta");

        string responseString = string.Empty;
        // JCFDI_SAT_CONSULTA_URL points the check at another service (e.g. the stand-in in stubs/SatConsultaCfdi).
        using HttpResponseMessage response = await Instance.PostAsync(Environment.GetEnvironmentVariable("JCFDI_SAT_CONSULTA_URL") ?? _urlConsultaCFDI, request, token).ConfigureAwait(false);

        responseString = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);

        // An empty body is recorded as service intermittency, so TryToGetStatusAsync treats it as
        // retryable.
        if (string.IsNullOrEmpty(responseString))
        {
            cfdi.Estatus = "Intermitencia en el servicio (SAT), intente más tarde";
            return;
        }

        System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(responseString);
        if (doc.Document is null)
        {
            return;
        }

        // Elements are matched by local name only, so namespace prefixes in the reply don't
        // matter. Contains also matches a code inside longer text. Codes 601 and 602 return early
        // and leave every other field untouched.
        System.Xml.Linq.XElement? element = doc.Descendants().FirstOrDefault(d => d.Name.LocalName == "CodigoEstatus");
        if (element is not null && element.Value.Contains("601"))
        {
            cfdi.Estatus = "Intermitencia en el servicio (SAT), intente más tarde";
            return;
        }

        if (element is not null && element.Value.Contains("602"))
        {
            cfdi.Estatus = "No Encontrado";
            return;
        }

        // Each remaining field is overwritten only when its element is present, so a reply that
        // lacks one keeps the earlier value on the Cfdi.
        element = doc.Descendants().FirstOrDefault(d => d.Name.LocalName == "EsCancelable");

        if (element is not null)
        {
            cfdi.EsCancelable = element.Value;
        }

        element = doc.Descendants().FirstOrDefault(d => d.Name.LocalName == "Estado");

        if (element is not null)
        {
            cfdi.Estatus = element.Value;
        }

        element = doc.Descendants().FirstOrDefault(d => d.Name.LocalName == "EstatusCancelacion");

        if (element is not null)
        {
            cfdi.EstatusCancelacion = element.Value;
        }

        element = doc.Descendants().FirstOrDefault(d => d.Name.LocalName == "ValidacionEFOS");

        if (element is not null)
        {
            // Known ValidacionEFOS codes are expanded to descriptive text. Any other value is
            // stored exactly as received.
            switch (element.Value)
            {
                case "200":
                    cfdi.ValidacionEFOS = "200: No se encontró en el listado de Empresas que Facturan Operaciones Simuladas (EFOS)";
                    break;

                case "201":
                    cfdi.ValidacionEFOS = "201: No se encontró en el listado de EFOS, y ninguno de los RFC A cuenta de terceros se encuentra dentro de la lista de Empresas que Facturan Operaciones Simuladas (EFOS)";
                    break;

                case "101":
                    cfdi.ValidacionEFOS = "101: El RFC emisor y algún RFC a cuenta de terceros de la factura verificada, se encuentran publicados en la lista de empresas que facturan operaciones simuladas de conformidad con los párrafos primero al quinto del artículo 69-b del CFF. ";
                    break;

                case "102":
                    cfdi.ValidacionEFOS = "102: El RFC a cuenta de terceros de la factura verificada, se encuentran publicados en la lista de empresas que facturan operaciones simuladas de conformidad con los párrafos primero al quinto del artículo 69-b del CFF.";
                    break;

                case "103":
                    cfdi.ValidacionEFOS = "103: Para el supuesto en que tenga varios RFC relacionados a cuenta de terceros: Alguno de los RFC a cuenta de terceros de la factura verificada, se encuentra publicado en la lista de empresas que facturan operaciones simuladas de conformidad con los párrafos primero al quinto del artículo 69-b del CFF. ";
                    break;

                case "104":
                    cfdi.ValidacionEFOS = "104: Para el supuesto en que tenga varios RFC relacionados a cuenta de terceros: El RFC del emisor y alguno de los RFC a cuenta de terceros de la factura verificada, se encuentran publicados en la lista de empresas que facturan operaciones simuladas de conformidad con los párrafos primero al quinto del artículo 69-b del CFF. ";
                    break;

                case "100":
                    cfdi.ValidacionEFOS = "100: Se encontró en el listado de EFOS. El emisor de la factura verificada se encuentra publicado en la lista de empresas que facturan operaciones simuladas de conformidad con los párrafos primero al quinto del Artículo 69-B del CFF";
                    break;

                default:
                    cfdi.ValidacionEFOS = element.Value ?? string.Empty;
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the SOAP request. Its expresionImpresa carries re, rr, tt, id and fe, filled from the
    /// emitter RFC, receiver RFC, total, UUID and the last 8 characters of Sello. Sello must be at
    /// least 8 characters long, or Substring throws ArgumentOutOfRangeException.
    /// </summary>
    private static string BuildRequestXML(Cfdi cfdi)
    {
        string emisor = string.Empty;
        string receptor = string.Empty;

        // Ampersands in either RFC are replaced with &amp; before they are inserted into the
        // expression.
        if (cfdi.Emisor.RFC.Contains('&'))
        {
            emisor = cfdi.Emisor.RFC.Replace("&", "&amp;");
        }
        else
        {
            emisor = cfdi.Emisor.RFC;
        }

        if (cfdi.Receptor.RFC.Contains('&'))
        {
            receptor = cfdi.Receptor.RFC.Replace("&", "&amp;");
        }
        else
        {
            receptor = cfdi.Receptor.RFC;
        }

        return
            $@"<soapenv:Envelope 
                xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" 
                xmlns:tem=""http://tempuri.org/"">
                <soapenv:Header/>
                <soapenv:Body>
                    <tem:Consulta>
                        <!--Optional:-->
                        <tem:expresionImpresa>
                            <![CDATA[?re={emisor}&rr={receptor}&tt={cfdi.Comprobante.Total}&id={cfdi.UUID}&fe={cfdi.Comprobante.Sello.Substring(cfdi.Comprobante.Sello.Length - 8, 8)}]]>
                        </tem:expresionImpresa>
                    </tem:Consulta>
                </soapenv:Body>
                </soapenv:Envelope>";
    }
}
