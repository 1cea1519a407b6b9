// Stand-in for the maker's DraleFen.JDescargaCfdi.WebServiceSat: what a download request asks for.
namespace DraleFen.JDescargaCfdi.WebServiceSat;

public class DownloadParameters
{
    public enum DownloadRequestType
    {
        CFDI,
        Cfdi,
        Metadata
    }

    public string ApplicantRfc { get; set; } = string.Empty;

    /// <summary>"s" format.</summary>
    public string InitialDate { get; set; } = string.Empty;

    /// <summary>"s" format.</summary>
    public string FinalDate { get; set; } = string.Empty;

    public string PrivateKeyPassword { get; set; } = string.Empty;

    public string PfxPath { get; set; } = string.Empty;

    public string IssuerRfc { get; set; } = string.Empty;

    public string ReceiverRfc { get; set; } = string.Empty;

    /// <summary>"Enviados" or "Recibidos".</summary>
    public string SentOrReceived { get; set; } = string.Empty;

    public DownloadRequestType RequestType { get; set; } = DownloadRequestType.CFDI;
}
