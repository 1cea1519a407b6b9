using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Models;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Helpers
{
    internal static class DownloadSchedulesHelpers
    {
        public static IEnumerable<ScheduledDownloadModel> ConvertToScheduledDownloadModel(this IEnumerable<ScheduledDownload> schedules)
        {
            List<ScheduledDownloadModel> downloadRequests = [];
            foreach (ScheduledDownload request in schedules)
            {
                downloadRequests.Add(new ScheduledDownloadModel
                {
                    Rfc = request.Rfc,
                    Name = request.Name,
                    PfxRoute = request.PfxRoute,
                    CertRoute = request.CertRoute,
                    PrivateKeyRoute = request.PrivateKeyRoute,
                    OpinionCumplimientoRoute = request.OpinionCumplimientoRoute,
                    OpinionCumplimientoWasDownload = request.OpinionCumplimientoWasDownload ?? string.Empty,
                    PrivateKeyPassword = request.PrivateKeyPassword,
                    IssuedExcelWorkbookRoute = request.IssuedExcelWorkbookRoute,
                    IssuedSheet = request.IssuedSheet,
                    ReceivedExcelWorkbookRoute = request.ReceivedExcelWorkbookRoute,
                    ReceivedSheet = request.ReceivedSheet,
                    RowNumber = request.RowNumber,
                    IsValid = request.IsValid,
                    Message = request.Message
                });
            }

            return downloadRequests;
        }

        public static IEnumerable<ScheduledDownload> ConvertToScheduledDownload(this IEnumerable<ScheduledDownloadModel> schedules)
        {
            List<ScheduledDownload> downloadRequests = [];
            foreach (ScheduledDownloadModel request in schedules)
            {
                downloadRequests.Add(new ScheduledDownload
                {
                    Rfc = request.Rfc,
                    Name = request.Name,
                    PfxRoute = request.PfxRoute,
                    CertRoute = request.CertRoute,
                    PrivateKeyRoute = request.PrivateKeyRoute,
                    OpinionCumplimientoRoute = request.OpinionCumplimientoRoute,
                    OpinionCumplimientoWasDownload = request.OpinionCumplimientoWasDownload,
                    PrivateKeyPassword = request.PrivateKeyPassword,
                    IssuedExcelWorkbookRoute = request.IssuedExcelWorkbookRoute,
                    IssuedSheet = request.IssuedSheet,
                    ReceivedExcelWorkbookRoute = request.ReceivedExcelWorkbookRoute,
                    ReceivedSheet = request.ReceivedSheet,
                    RowNumber = request.RowNumber,
                    IsValid = request.IsValid,
                    Message = request.Message
                });
            }

            return downloadRequests;
        }
    }
}
