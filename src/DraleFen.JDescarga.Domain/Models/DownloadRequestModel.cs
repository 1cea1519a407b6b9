/*
 * Mutable data holder for one download request: it carries the request identifiers, status codes,
 * message, download count and the downloaded packages, plus string fields for the applicant, date
 * range, key material, folder and flags. Every string starts empty and the package list starts as
 * an empty list, so reads do not hit null unless a caller assigns it.
 */
using DraleFen.JDescarga.Domain.Entities;

namespace DraleFen.JDescarga.Domain.Models;

public class DownloadRequestModel
{
    public int DownloadRequestId
    {
        get; set;
    }
    public string RequestId { get; set; } = string.Empty;
    public int StatusCode
    {
        get; set;
    }
    public string RequestStatus { get; set; } = string.Empty;
    public int RequestStatusCode
    {
        get; set;
    }
    public string Message { get; set; } = string.Empty;
    public int DownloadCount
    {
        get; set;
    }
    /// <summary>
    /// Starts as an empty list so callers can add packages or count them without a null check.
    /// </summary>
    public List<DownloadPackage> DownloadPackages { get; set; } = [];

    //+++++++++++++++++++++++ properties for knowing the request status ++++++++++++++++++++++
    public string ApplicantRfc { get; set; } = string.Empty;
    /// <summary>
    /// Dates are plain strings, so this class enforces no date format.
    /// </summary>
    public string InitialDate { get; set; } = string.Empty;
    public string FinalDate { get; set; } = string.Empty;
    public string PrivateKeyPassword { get; set; } = string.Empty;
    public string PfxPath { get; set; } = string.Empty;
    public string DownloadRequestType { get; set; } = string.Empty;
    public string RequestDate { get; set; } = string.Empty;
    public string SentOrReceived { get; set; } = string.Empty;
    public string RemainingDownloads { get; set; } = string.Empty;
    public string XmlDownloadFolder { get; set; } = string.Empty;
    /// <summary>
    /// Kept as a string rather than a bool, so any yes/no convention is set by the code that fills
    /// it.
    /// </summary>
    public string IsDownloaded { get; set; } = string.Empty;
    public string WasSent { get; set; } = string.Empty;
}
