/*
 * Carries the outcome of checking a request: identifier, counts, status codes, message and package
 * list, matching the same fields on DownloadRequest.
 */
using System.Collections.Generic;

namespace DraleFen.JDescarga.Domain.Entities;

public class RequestValidation
{
    /// <summary>
    /// Unlike DownloadRequest, these strings have no default and stay null until set.
    /// </summary>
    public string RequestId { get; set; }
    public int DownloadCount { get; set; }
    public int RequestStatus { get; set; }
    public int StatusCode { get; set; }
    public int RequestStatusCode { get; set; }
    public string Message { get; set; }
    public List<DownloadPackage> DownloadPackages { get; set; } = new();
}
