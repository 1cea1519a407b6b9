/*
 * View model that generates PDF files from a folder of CFDI XML files. The user picks a source
 * folder and a destination folder, then GeneratePdfAsync runs a fixed sequence of steps. It checks
 * the license, validates the folders and offers to create a missing destination. It then reads the
 * CFDIs to require at least one license-authorized RFC, runs the creator with progress reporting
 * and opens the destination folder. CanUse is false for the whole run and set back to true in the
 * finally block. ChangeProgress and ChangeActualProcess push progress and step text to the UI
 * thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JLectorCfdi.Pdf;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;
using DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;
using static DraleFen.LectorCfdi.UI.WPF.App;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.PDF
{
    internal partial class PdfViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved from the application host when the view model is constructed, so
        /// AppHost.Services must already be built by then.
        /// </summary>
        private readonly ILicenseGateService _licenseGate =
            AppHost.Services.GetRequiredService<ILicenseGateService>();

        private readonly IDialogService _dialogService = new DialogService();

        [ObservableProperty] private string _actualProcess = string.Empty;
        [ObservableProperty] private double _progress;
        [ObservableProperty] private bool _canUse = true;
        [ObservableProperty] private string _pdfRoute = string.Empty;

        private string _xmlRoute = string.Empty;
        public string XmlRoute
        {
            get => _xmlRoute;
            // A non-empty XML folder also replaces PdfRoute with a PDF subfolder, for example
            // "C:\Facturas" becomes "C:\Facturas\PDF". An empty value leaves PdfRoute unchanged.
            set
            {
                SetProperty(ref _xmlRoute, value);
                if (!string.IsNullOrEmpty(value))
                {
                    PdfRoute = _xmlRoute + @"\PDF";
                }
            }
        }

        [RelayCommand]
        private void SelectXmlRoute()
        {
            var selected = PathPicker.ShowSelectFolderDialog(
                "Seleccione la carpeta con XML");
            // A cancelled dialog returns null, which clears XmlRoute but keeps the previous
            // PdfRoute.
            XmlRoute = selected ?? string.Empty;
        }

        [RelayCommand]
        private void SelectPdfRoute()
        {
            var selected = PathPicker.ShowSelectFolderDialog(
                "Seleccione la carpeta para guardar la representación impresa del CFDI");
            PdfRoute = selected ?? string.Empty;
        }

        [RelayCommand]
        private async Task GeneratePdfAsync()
        {
            // Reports go to ChangeProgress, and the handler is detached in finally so repeated
            // runs do not stack handlers.
            var progress = new Progress<double>();
            progress.ProgressChanged += ChangeProgress;

            // Every early return below still passes through finally, which sets CanUse back to
            // true.
            CanUse = false;

            try
            {
                // The status is kept so the days-remaining notice at the end can use it.
                var status = await _licenseGate.GetCurrentStatusAsync();
                if (!status.IsValid)
                {
                    ShowError(status.Message ?? "La licencia está caducada o no es válida.");
                    return;
                }

                // Checks run in order: the source folder must exist, the destination must be set,
                // and a missing destination needs user confirmation.
                if (string.IsNullOrEmpty(XmlRoute) || !Directory.Exists(XmlRoute))
                {
                    ShowWarning("La ruta para leer XML no existe.");
                    return;
                }
                else if (string.IsNullOrEmpty(PdfRoute))
                {
                    ShowWarning("Debe indicar la ruta para guardar los PDF.");
                    return;
                }
                else if (!Directory.Exists(PdfRoute))
                {
                    var confirmViewModel = new ConfirmationViewModel(
                        "Crear Carpeta",
                        $"La carpeta de destino '{PdfRoute}' no existe. ¿Desea crearla ahora?");

                    var create = await _dialogService.ShowDialogAsync<ConfirmationViewModel, bool>(
                        confirmViewModel);

                    // Declining aborts without creating the folder or generating anything.
                    if (!create)
                    {
                        return;
                    }

                    Directory.CreateDirectory(PdfRoute);
                }

                using var tokenSource = new CancellationTokenSource();

                var pdfCreator = Pdf
                    .PdfCreator.Create()
                    .CreateFromFolder(XmlRoute, PdfRoute).CopyXml(true);

                // CFDIs are read once just to gather RFCs. Emisor and receptor RFCs are merged,
                // blanks are dropped and duplicates are removed case-insensitively, so "ABC" and
                // "abc" are checked once.
                var allRfcs = (await pdfCreator.ReadCfdisAsync(tokenSource.Token, null))
                    .SelectMany(c => new[] { c.Emisor.RFC, c.Receptor.RFC })
                    .Where(rfc => !string.IsNullOrWhiteSpace(rfc))
                    .Distinct(StringComparer.OrdinalIgnoreCase);

                bool rfcAutorizado = false;
                // One authorized RFC is enough, so the loop stops at the first match.
                foreach (var rfc in allRfcs)
                {
                    if (await _licenseGate.IsRfcAuthorizedAsync(rfc)) { rfcAutorizado = true; break; }
                }

                if (!rfcAutorizado)
                {
                    ShowError("Ninguno de los RFC en estos CFDI está autorizado bajo su licencia actual.");
                    return;
                }

                // The same creator that was read above now writes the PDFs, reporting numeric
                // progress and step descriptions.
                await pdfCreator.RunAsync(progress, ChangeActualProcess, tokenSource.Token);

                // Opens the destination folder through the shell once generation finishes.
                Process.Start(new ProcessStartInfo(PdfRoute)
                {
                    UseShellExecute = true
                });

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    // For example, a trial with 3 days left shows "3 día(s) restante(s) de prueba
                    // gratuita.", and 8 days left shows nothing.
                    if (status.DaysRemaining <= 7)
                    {
                        var msj = status.IsTrial
                            ? $"{status.DaysRemaining} día(s) restante(s) de prueba gratuita."
                            : $"{status.DaysRemaining} día(s) restante(s) de licencia.";
                        ShowInfo(msj);
                    }
                });
            }
            catch (AggregateException ae)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowError(ae.Message);
                });
            }
            catch (Exception ex)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowError(ex.Message);
                });
            }
            finally
            {
                // Clears the step text so no stale status remains after success, an early return
                // or an error.
                ChangeActualProcess(string.Empty);
                progress.ProgressChanged -= ChangeProgress;
                CanUse = true;
            }
        }

        private void ChangeProgress(object? sender, double e)
        {
            // Posted to the dispatcher without awaiting, so progress updates on the UI thread
            // whichever thread raised the report.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() => Progress = e);
        }

        private void ChangeActualProcess(string actualProcess)
        {
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ActualProcess = actualProcess;
            });
        }

        /// <summary>
        /// Loading and unloading need no work here.
        /// </summary>
        public override Task OnLoadAsync() => Task.CompletedTask;

        public override Task OnUnloadAsync() => Task.CompletedTask;
    }
}
