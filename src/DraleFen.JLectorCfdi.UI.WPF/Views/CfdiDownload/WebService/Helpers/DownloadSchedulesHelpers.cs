/*
 * Converts scheduled-download records between the domain entity and the model used by the WPF
 * view, in both directions, copying each property one to one. Both converters run eagerly and keep
 * input order. The only value they change is a null OpinionCumplimientoWasDownload, which becomes
 * an empty string on the way into the model.
 */
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Models;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Helpers
{
    internal static class DownloadSchedulesHelpers
    {
        /// <summary>
        /// Enumerates the source once, immediately rather than deferred; an empty sequence yields
        /// an empty list, and a null one throws when the foreach starts.
        /// </summary>
        public static IEnumerable<ScheduledDownloadModel> ConvertToScheduledDownloadModel(this IEnumerable<ScheduledDownload> schedules)
        {
            List<ScheduledDownloadModel> scheduledDownloads = [];
            foreach (ScheduledDownload schedule in schedules)
            {
                // A null OpinionCumplimientoWasDownload arrives in the model as string.Empty, so a
                // round trip through both converters turns null into an empty string.
                scheduledDownloads.Add(new ScheduledDownloadModel
                {
                    Rfc = schedule.Rfc,
                    Name = schedule.Name,
                    PfxRoute = schedule.PfxRoute,
                    CertRoute = schedule.CertRoute,
                    PrivateKeyRoute = schedule.PrivateKeyRoute,
                    OpinionCumplimientoRoute = schedule.OpinionCumplimientoRoute,
                    OpinionCumplimientoWasDownload = schedule.OpinionCumplimientoWasDownload ?? string.Empty,
                    PrivateKeyPassword = schedule.PrivateKeyPassword,
                    IssuedExcelWorkbookRoute = schedule.IssuedExcelWorkbookRoute,
                    IssuedSheet = schedule.IssuedSheet,
                    ReceivedExcelWorkbookRoute = schedule.ReceivedExcelWorkbookRoute,
                    ReceivedSheet = schedule.ReceivedSheet,
                    RowNumber = schedule.RowNumber,
                    IsValid = schedule.IsValid,
                    Message = schedule.Message
                });
            }

            return scheduledDownloads;
        }

        /// <summary>
        /// Copies OpinionCumplimientoWasDownload unchanged, so an empty string from the model stays
        /// empty and does not revert to null.
        /// </summary>
        public static IEnumerable<ScheduledDownload> ConvertToScheduledDownload(this IEnumerable<ScheduledDownloadModel> schedules)
        {
            List<ScheduledDownload> scheduledDownloads = [];
            foreach (ScheduledDownloadModel schedule in schedules)
            {
                scheduledDownloads.Add(new ScheduledDownload
                {
                    Rfc = schedule.Rfc,
                    Name = schedule.Name,
                    PfxRoute = schedule.PfxRoute,
                    CertRoute = schedule.CertRoute,
                    PrivateKeyRoute = schedule.PrivateKeyRoute,
                    OpinionCumplimientoRoute = schedule.OpinionCumplimientoRoute,
                    OpinionCumplimientoWasDownload = schedule.OpinionCumplimientoWasDownload,
                    PrivateKeyPassword = schedule.PrivateKeyPassword,
                    IssuedExcelWorkbookRoute = schedule.IssuedExcelWorkbookRoute,
                    IssuedSheet = schedule.IssuedSheet,
                    ReceivedExcelWorkbookRoute = schedule.ReceivedExcelWorkbookRoute,
                    ReceivedSheet = schedule.ReceivedSheet,
                    RowNumber = schedule.RowNumber,
                    IsValid = schedule.IsValid,
                    Message = schedule.Message
                });
            }

            // Returns a filled list, a snapshot whose membership does not change if the source
            // sequence later does.
            return scheduledDownloads;
        }
    }
}
