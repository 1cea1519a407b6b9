/*
 * Holds the state of one download request: requester, date range, credential paths, status codes,
 * message and the packages listed for it. Every string field defaults to empty, so none start out
 * null.
 */
using System.Collections.Generic;

namespace DraleFen.JDescarga.Domain.Entities;

public class DownloadRequest
{
    public int DownloadRequestId { get; set; }
    /// <summary>
    /// Counts and statuses here are integers, while the later count and flags are text.
    /// </summary>
    public int DownloadCount { get; set; }
    public int RequestStatus { get; set; }
    public string RequestId { get; set; } = string.Empty;
    public int StatusCode { get; set; }
    public int RequestStatusCode { get; set; }
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so packages can be added without a null check.
    /// </summary>
    public List<DownloadPackage> DownloadPackages { get; set; } = new();
    public string ApplicantRfc { get; set; } = string.Empty;
    public string InitialDate { get; set; } = string.Empty;
    public string FinalDate { get; set; } = string.Empty;
    public string PrivateKeyPassword { get; set; } = string.Empty;
    public string PfxPath { get; set; } = string.Empty;
    public string DownloadRequestType { get; set; } = string.Empty;
    public string RequestDate { get; set; } = string.Empty;
    public string SentOrReceived { get; set; } = string.Empty;
    /// <summary>
    /// Kept as text like the flags below, so any conversion to a number or boolean is left to
    /// whoever reads it.
    /// </summary>
    public string RemainingDownloads { get; set; } = string.Empty;
    public string XmlDownloadFolder { get; set; } = string.Empty;
    public string IsDownloaded { get; set; } = string.Empty;
    public string WasSent { get; set; } = string.Empty;
}
