/*
 * Holds one package identifier, tied to its owning download request by key and reference.
 */
namespace DraleFen.JDescarga.Domain.Entities;

public class DownloadPackage
{
    public int DownloadPackageId { get; set; }
    public string PackageId { get; set; }

    public int DownloadRequestId { get; set; }
    public DownloadRequest DownloadRequest { get; set; }
}
