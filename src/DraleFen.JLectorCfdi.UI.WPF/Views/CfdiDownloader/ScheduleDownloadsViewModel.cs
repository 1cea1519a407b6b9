/*
 * Lets the user load a list of scheduled CFDI downloads from an Excel sheet, check each row
 * against the files and certificate it names, and replace the stored schedule with that list. The
 * constructor loads the stored schedule in the background into ScheduledDownloads, the collection
 * the view binds to. Picking a workbook rebuilds that collection from the sheet, and
 * ValidateScheduledDownloads then sets IsValid and Message on each row. Schedule saves only when
 * every row is valid; it replaces the stored list and writes the earlier list back if saving fails
 * after the delete.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Models;
using DraleFen.JXLDataTableExtractor;
using DraleFen.JXLDataTableExtractor.Configuration;
using DraleFen.JXLDataTableExtractor.Helpers;
using DraleFen.JXLDataTableExtractor.JXLExtractedData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Helpers;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader
{
    internal partial class ScheduleDownloadsViewModel : ViewModelBase
    {
        /// <summary>
        /// Path of the workbook chosen in SearchExcelFileAsync; ReadAgendaFromExcelFileAsync reads
        /// from this property rather than taking a parameter.
        /// </summary>
        [ObservableProperty] private string _excelFile = string.Empty;

        /// <summary>
        /// Raised by the return command; the handler attached in the constructor ignores the bool
        /// argument and navigates back to the downloader view.
        /// </summary>
        public event EventHandler<bool>? ReturnToCfdiDownloaderView;

        /// <summary>
        /// Holds either the stored schedule after LoadSchedulesAsync or the rows just read from
        /// Excel; Schedule persists whatever this collection holds.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ScheduledDownloadModel> _scheduledDownloads = [];

        public ScheduleDownloadsViewModel()
        {
            // The load is not awaited; the continuation runs only when the task faults, and it
            // shows the innermost exception's message.
            _ = Task.Run(LoadSchedulesAsync).ContinueWith(task => ShowError($"Error al cargar la agenda:\n\r{task.Exception!.GetBaseException().Message}"),
                TaskContinuationOptions.OnlyOnFaulted);
            ReturnToCfdiDownloaderView += async (_, _) => await NavigateFromChildViewModelAsync(nameof(CfdiDownloaderViewModel));
        }

        private async Task LoadSchedulesAsync()
        {
            var downloads = await ScheduledDownloadsService.GetAllScheduledDownloadsAsync();

            // Assigning a new collection, instead of filling the old one, raises the generated
            // property-change notification so the view rebinds to it.
            ScheduledDownloads = new ObservableCollection<ScheduledDownloadModel>(
                DownloadSchedulesHelpers.ConvertToScheduledDownloadModel(downloads));
        }

        [RelayCommand]
        private void ReturnToCfdiDownloader()
        {
            ReturnToCfdiDownloaderView?.Invoke(this, true);
        }

        [RelayCommand]
        private async Task SearchExcelFileAsync()
        {
            // If no path comes back, the emptiness check that follows ends the command.
            ExcelFile = PathPicker.ShowSelectFileDialog("Seleccione el archivo .xls", "Archivos excel (*.xls;*.xlsx)|*.xls;*.xlsx")!;

            if (string.IsNullOrEmpty(ExcelFile))
                return;

            if (!new FileInfo(ExcelFile).Exists)
            {
                ShowWarning("El libro de excel no existe. Por favor ingrese una ruta correcta.");

                return;
            }

            await ReadAgendaFromExcelFileAsync();
        }

        private async Task ReadAgendaFromExcelFileAsync()
        {
            // Reads the first worksheet and extracts columns 1 to 11, keeping only rows whose
            // column 1 is not null or empty. Skip(1) drops the first extracted row, which is the
            // header.
            var extractedDataRows = DataTableExtractor.Configure()
                .Workbook(ExcelFile)
                .SearchLimits(2, 8)
                .Worksheet(0)
                .ReadOnlyTheIndicatedSheets()
                .ColumnIndex(1)
                .ConditionToExtractRow(ConditionalsToExtractRow.IsNotNullOrEmpty)
                .ColumnIndex(2)
                .ColumnIndex(3)
                .ColumnIndex(4)
                .ColumnIndex(5)
                .ColumnIndex(6)
                .ColumnIndex(7)
                .ColumnIndex(8)
                .ColumnIndex(9)
                .ColumnIndex(10)
                .ColumnIndex(11)
                .GetExtractedRows()
                .Skip(1).ToList();

            ScheduledDownloads.Clear();
            // Incremented before each add, so the first data row gets 2, the next 3, and so on;
            // the error list reports these numbers.
            var rowNumber = 1;
            foreach (var data in extractedDataRows)
            {
                rowNumber++;

                // Columns are keyed by their index as text, "1" to "11", matching the ColumnIndex
                // calls above. IsValid starts false until validation sets it.
                ScheduledDownloads.Add(new ScheduledDownloadModel
                {
                    Rfc = data.Columns["1"],
                    Name = data.Columns["2"],
                    PfxRoute = data.Columns["3"],
                    CertRoute = data.Columns["4"],
                    PrivateKeyRoute = data.Columns["5"],
                    PrivateKeyPassword = data.Columns["6"],
                    OpinionCumplimientoRoute = data.Columns["7"], 
                    IssuedExcelWorkbookRoute = data.Columns["8"], 
                    IssuedSheet = data.Columns["9"], 
                    ReceivedExcelWorkbookRoute = data.Columns["10"],
                    ReceivedSheet = data.Columns["11"],
                    RowNumber = rowNumber,
                    IsValid = false
                });
            }

            ValidateScheduledDownloads();

            if (ScheduledDownloads.Any(x => !x.IsValid))
            {
                // Aggregate has no seed and would throw on an empty sequence, but the Any check
                // guarantees at least one invalid row. Each row's block is separated by blank
                // lines.
                ShowError("Error(es) en la(s) fila(s):\n\r" + ScheduledDownloads.Where(x => !x.IsValid).Select(x =>
                    $"Fila: {x.RowNumber}\n\r{x.Rfc}\n\r{x.Name}\n\r{x.Message}\n\r").Aggregate((concat, val) => concat + "\n\r\n\r" + val));
            }
        }

        /// <summary>
        /// Every check runs on each row even after one fails, so Message gathers all of the row's
        /// problems; the row is valid only if no check fails.
        /// </summary>
        private void ValidateScheduledDownloads()
        {
            foreach (var scheduledDownload in ScheduledDownloads)
            {
                var isValid = true;

                if (scheduledDownload.Rfc.Length > 13 || scheduledDownload.Rfc.Length < 12)
                {
                    // This check assigns Message while the later ones append, so a row with a bad
                    // RFC length starts its text with this message.
                    scheduledDownload.Message = "El RFC debe ser de 12 o 13 caracteres.\n\r";
                    isValid = false;
                }

                // The file must exist and end in .pfx, compared without regard to letter case.
                if (!File.Exists(scheduledDownload.PfxRoute) || !string.Equals(Path.GetExtension(scheduledDownload.PfxRoute), ".pfx", StringComparison.OrdinalIgnoreCase))
                {
                    scheduledDownload.Message += "El archivo .pfx no es válido.\n\r";
                    isValid = false;
                }

                if (string.IsNullOrEmpty(scheduledDownload.PrivateKeyPassword))
                {
                    scheduledDownload.Message += "Debe ingresar la contraseña de la clave privada.\n\r";
                    isValid = false;
                }

                // Lower-casing makes the extension test case-insensitive, so "Book.XLSX" passes.
                var issuedWorkbookExtension = Path.GetExtension(scheduledDownload.IssuedExcelWorkbookRoute).ToLowerInvariant();

                if (issuedWorkbookExtension is not (".xls" or ".xlsx" or ".xlsm"))
                {
                    scheduledDownload.Message += "La ruta del libro para guardar el reporte de CFDI emitidos no es válida.\n\r";
                    isValid = false;
                }

                if (string.IsNullOrEmpty(scheduledDownload.IssuedSheet))
                {
                    scheduledDownload.Message += "Debe indicar un nombre para la hoja de los CFDI emitidos.\n\r";
                    isValid = false;
                }

                var receivedWorkbookExtension = Path.GetExtension(scheduledDownload.ReceivedExcelWorkbookRoute).ToLowerInvariant();

                if (receivedWorkbookExtension is not (".xls" or ".xlsx" or ".xlsm"))
                {
                    scheduledDownload.Message += "La ruta del libro para guardar el reporte de CFDI recibidos no es válida.\n\r";
                    isValid = false;
                }

                if (string.IsNullOrEmpty(scheduledDownload.ReceivedSheet))
                {
                    scheduledDownload.Message += "Debe indicar un nombre para la hoja de los CFDI recibidos.\n\r";
                    isValid = false;
                }

                // The rfc and expirationDate returned here feed the two checks that follow.
                if (!CertificateHelper.TryOpenPfx(scheduledDownload.PfxRoute, scheduledDownload.PrivateKeyPassword, out var rfc, out var expirationDate))
                {
                    scheduledDownload.Message += "No se pudo acceder a la información del archivo .pfx\n\rPor favor revise la ruta y la contraseña.\n\r";
                    isValid = false;
                }

                // Ordinal, case-sensitive comparison: an RFC that differs from the certificate's
                // only in letter case is reported as a mismatch.
                if (scheduledDownload.Rfc != rfc)
                {
                    scheduledDownload.Message += "El RFC del archivo .pfx no coincide con el RFC indicado.\n\r";
                    isValid = false;
                }

                // The date text is parsed with the current culture's format, so the result depends
                // on the machine's regional settings.
                if (!DateTime.TryParse(expirationDate, CultureInfo.CurrentCulture, out var expDate))
                {
                    scheduledDownload.Message += "No se pudo extraer la vigencia del archivo .pfx\n\r";
                    isValid = false;
                }
                else if (DateTime.Now > expDate)
                {
                    // An expired certificate marks the row invalid like any other failed check, so
                    // Schedule refuses to save the whole list.
                    scheduledDownload.Message += "Precaución: El certificado caducó.\n\r";
                    isValid = false;
                }

                scheduledDownload.IsValid = isValid;
            }
        }

        [RelayCommand]
        private async Task DeleteSchedule()
        {
            try
            {
                // Removes the entire stored schedule, then reloads so the view shows the now-empty
                // store.
                await ScheduledDownloadsService.DeleteAllScheduledDownloadsAsync();

                ShowWarning("Se eliminó la agenda");

                await LoadSchedulesAsync();
            }
            catch (Exception ex)
            {
                ShowError($"Error. No se guardó la agenda:\n\r{ex.Message}");
            }
        }

        [RelayCommand]
        private async Task Schedule()
        {
            // An empty collection passes this check; scheduling with no rows then deletes the
            // stored schedule and saves nothing.
            if (ScheduledDownloads.Any(x => !x.IsValid))
            {
                ShowWarning("Antes de guardar todos los datos deben ser correctos.");

                return;
            }

            // Copies each view row, field by field, into the entity the service stores, including
            // the validation state and message.
            var downloads = new List<ScheduledDownload>();
            foreach (var scheduledDownload in ScheduledDownloads)
            {
                downloads.Add(new ScheduledDownload
                {
                    Rfc = scheduledDownload.Rfc,
                    Name = scheduledDownload.Name,
                    PfxRoute = scheduledDownload.PfxRoute,
                    CertRoute = scheduledDownload.CertRoute,
                    PrivateKeyRoute = scheduledDownload.PrivateKeyRoute,
                    PrivateKeyPassword = scheduledDownload.PrivateKeyPassword,
                    OpinionCumplimientoRoute = scheduledDownload.OpinionCumplimientoRoute,
                    IssuedExcelWorkbookRoute = scheduledDownload.IssuedExcelWorkbookRoute,
                    IssuedSheet = scheduledDownload.IssuedSheet,
                    ReceivedExcelWorkbookRoute = scheduledDownload.ReceivedExcelWorkbookRoute,
                    ReceivedSheet = scheduledDownload.ReceivedSheet,
                    
                    RowNumber = scheduledDownload.RowNumber,
                    IsValid = scheduledDownload.IsValid,
                    Message = scheduledDownload.Message
                });
            }

            var saved = 0;
            var deleted = false;
            // Captured before the delete so it can be written back if saving the new list fails.
            List<ScheduledDownload> previousDownloads = [];
            try
            {
                previousDownloads = await ScheduledDownloadsService.GetAllScheduledDownloadsAsync();

                // Rollback depends on this flag, so a failure while reading or deleting writes
                // nothing back.
                deleted = await ScheduledDownloadsService.DeleteAllScheduledDownloadsAsync();

                saved = await ScheduledDownloadsService.SaveAllScheduledDownloads(downloads);
            }
            catch (Exception ex)
            {
                ShowError($"Error. No se guardó la agenda:\n\r{ex.Message}");

                // Se restaura la agenda anterior.
                try
                {
                    if (deleted)
                        await ScheduledDownloadsService.SaveAllScheduledDownloads(previousDownloads);
                }
                catch (Exception)
                {
                    // Shown after the save error, so the user sees both messages.
                    ShowError("No se pudo restaurar la agenda anterior.");
                }
            }

            // saved stays 0 after any failure and also when the list was empty, and in both cases
            // no confirmation is shown.
            if (saved > 0)
            {
                if (saved == 1)
                    ShowWarning($"Se eliminó la agenda anterior, y se guardó 1 descarga programada.");
                else
                    ShowWarning($"Se eliminó la agenda anterior, y se guardaron {saved} descargas programadas.");
            }
        }

        /// <summary>
        /// Load and unload need no work; the schedule is loaded in the constructor.
        /// </summary>
        public override Task OnLoadAsync()
        {
            return Task.CompletedTask;
        }

        public override Task OnUnloadAsync()
        {
            return Task.CompletedTask;
        }
    }
}
