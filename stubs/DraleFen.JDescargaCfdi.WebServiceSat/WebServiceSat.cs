// Stand-in for the maker's DraleFen.JDescargaCfdi.WebServiceSat: authenticates, requests, verifies and downloads
// through the four parts, which play the SAT's mass-download web service on this machine.
using DraleFen.JDescarga.Domain.Entities;

namespace DraleFen.JDescargaCfdi.WebServiceSat;

public class WebServiceSat(
    DownloadParameters downloadParameters,
    Authenticator authenticator,
    DownloadRequester downloadRequester,
    DownloadRequestChecker downloadRequestChecker,
    RequestDownloader requestDownloader)
{
    public DownloadParameters DownloadParameters { get; } = downloadParameters;

    public Task<DownloadRequest> DownloadRequestAsync() => Task.Run(() =>
    {
        authenticator.Authenticate(DownloadParameters);
        string requestId = downloadRequester.Request(DownloadParameters).RequestId;

        return new DownloadRequest
        {
            RequestId = requestId,
            StatusCode = 5000,
            Message = "Solicitud Aceptada",
            ApplicantRfc = DownloadParameters.ApplicantRfc,
            InitialDate = DownloadParameters.InitialDate,
            FinalDate = DownloadParameters.FinalDate,
            PfxPath = DownloadParameters.PfxPath,
            PrivateKeyPassword = DownloadParameters.PrivateKeyPassword,
            RemainingDownloads = LocalService.AllowedDownloads.ToString(),
        };
    });

    public Task<RequestValidation> ValidateRequestAsync(string requestId, CancellationToken token = default) => Task.Run(() =>
    {
        authenticator.Authenticate(DownloadParameters);
        return downloadRequestChecker.Check(requestId);
    }, token);

    public Task<List<string>> DownloadBase64StringsAsync(string packageId) => Task.Run(() =>
    {
        authenticator.Authenticate(DownloadParameters);
        return new List<string> { requestDownloader.Download(packageId) };
    });
}
