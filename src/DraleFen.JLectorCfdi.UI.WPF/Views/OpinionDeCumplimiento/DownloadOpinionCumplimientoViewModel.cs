/*
 * Downloads compliance-opinion PDFs for a list of scheduled clients by driving a Chromium browser
 * through Playwright, logging in with each client's certificate, private key and password, and
 * saving each PDF under that client's folder. OnLoadAsync fills the mode list and loads the
 * schedules. The download command then checks the license, picks rows by the selected mode and
 * drops RFCs the license does not cover. It works through the remaining rows one browser context
 * at a time. Each row's status text is written back to the row and the whole collection is
 * persisted at the end, which is what the pending-only mode reads on the next run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.WebService.Models;
using DraleFen.JDescargaOpinionCumplimientoSAT;
using DraleFen.LectorCfdi.UI.WPF;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Playwright;
using System.Collections.ObjectModel;
using System.Diagnostics;
using UglyToad.PdfPig;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.OpinionDeCumplimiento;
internal partial class DownloadOpinionCumplimientoViewModel : ViewModelBase
{
    // JCFDI_SAT_OPINION_URL points the download at another page (e.g. the stand-in in stubs/SatConsultaCfdi).
    private static readonly string _satLoginUrl = Environment.GetEnvironmentVariable("JCFDI_SAT_OPINION_URL") ?? "https://ptsc32d.clouda.sat.gob.mx/?/reporteOpinion32DContribuyente";

    /// <summary>
    /// Rows bound to the grid. LoadSchedulesAsync replaces the whole collection, and it is saved
    /// back in full after a run or a status reset.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ScheduledDownloadModel> _scheduledDownloads = [];

    /// <summary>
    /// Changing the selection re-evaluates OpenFolderCommand, so the button follows whether the
    /// selected row's folder exists.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenFolderCommand))]
    private ScheduledDownloadModel? _selectedScheduledDownload;

    /// <summary>
    /// Enables the download button. It is cleared while loading or running and set again when a run
    /// ends or when loading finds rows.
    /// </summary>
    [ObservableProperty]
    private bool _canDownload;

    [ObservableProperty]
    private bool _canOpenFolder;

    /// <summary>
    /// Feeds Headless in GetLaunchOptions, so true hides the browser window. OnLoadAsync turns it
    /// on each time the view loads.
    /// </summary>
    [ObservableProperty]
    private bool _executeInBackground;

    /// <summary>
    /// Percentage from 0 to 100 over the rows being processed; reset to 0 when a run ends.
    /// </summary>
    [ObservableProperty]
    private double _opinionDownloadProgress;

    [ObservableProperty]
    private string _actualProcess = string.Empty;

    [ObservableProperty]
    private ObservableCollection<string> _downloadSettings = [];

    /// <summary>
    /// Must equal one of the three literal strings added in OnLoadAsync.
    /// DownloadOpinionesCumplimientoAsync compares against those exact texts, so renaming an entry
    /// needs the same change there.
    /// </summary>
    [ObservableProperty]
    private string _downloadSettingSelection = string.Empty;

    public event EventHandler<bool>? GoToScheduleDownloads;

    // Licencias
    private readonly ILicenseGateService _licenseGate =
    App.AppHost.Services.GetRequiredService<ILicenseGateService>();

    public override async Task OnLoadAsync()
    {
        // Clearing first keeps repeated loads from adding the three modes again.
        DownloadSettings.Clear();

        ExecuteInBackground = true;

        DownloadSettings.Add("Descargar Pendientes");
        DownloadSettings.Add("Descargar Todo");
        DownloadSettings.Add("Descargar Seleccionado");

        // Defaults to the pending-only mode.
        DownloadSettingSelection = DownloadSettings[0];

        CanDownload = false;

        await LoadSchedulesAsync();

        ActualProcess = "Listo para iniciar.";
    }

    public override Task OnUnloadAsync()
    {
        SelectedScheduledDownload = null;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Reads the persisted schedules and converts them to bindable models; download stays disabled
    /// when the list is empty.
    /// </summary>
    private async Task LoadSchedulesAsync()
    {
        CanDownload = false;

        var result = await ScheduledDownloadsService.GetAllScheduledDownloadsAsync();
        ScheduledDownloads = new ObservableCollection<ScheduledDownloadModel>(DownloadSchedulesHelpers.ConvertToScheduledDownloadModel(result));

        if (ScheduledDownloads.Count > 0)
        {
            CanDownload = true;
        }
    }

    /// <summary>
    /// Returns the license's validity and tells the user about it: an error when invalid, or an
    /// info notice when 7 or fewer days remain (3 days gives "3 día(s) restante(s)..."). Any
    /// exception from the gate, such as a network failure, is shown and counted as invalid.
    /// </summary>
    private async Task<bool> CheckStaticLicense()
    {
        try
        {
            var status = await _licenseGate.GetCurrentStatusAsync();

            if (!status.IsValid)
            {
                ShowError(status.Message ?? "La licencia está caducada o no es válida.");
            }
            else if (status.DaysRemaining <= 7)
            {
                ShowInfo(
                    status.IsTrial
                        ? $"{status.DaysRemaining} día(s) restante(s) de prueba gratuita."
                        : $"{status.DaysRemaining} día(s) restante(s) de licencia.");
            }

            return status.IsValid;
        }
        catch (Exception ex)
        {
            // Marshals the error message onto the UI thread's dispatcher.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError($"Error al verificar la licencia, por favor revise su conexión a Internet.\n\r{ex.Message}");
            });

            return false;
        }
    }

    /// <summary>
    /// Clears every row's status text so the next pending-only run treats all rows as not
    /// downloaded, then persists the change.
    /// </summary>
    [RelayCommand]
    private async Task CleanDownloadStatusAsync()
    {
        if (ScheduledDownloads.Count == 0)
        {
            return;
        }

        foreach (var scheduledDownload in ScheduledDownloads)
        {
            scheduledDownload.OpinionCumplimientoWasDownload = string.Empty;
        }

        await SaveOpinionesCumplimientoAsync();

        await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            ShowInfo("Estatus de descarga reiniciados");
        });
    }

    /// <summary>
    /// Replaces the stored schedules with the current collection by deleting all entries and saving
    /// the whole list. Failures are shown to the user, not rethrown.
    /// </summary>
    private async Task SaveOpinionesCumplimientoAsync()
    {
        try
        {
            await ScheduledDownloadsService.DeleteAllScheduledDownloadsAsync();
            await ScheduledDownloadsService.SaveAllScheduledDownloads(DownloadSchedulesHelpers.ConvertToScheduledDownload(ScheduledDownloads));
        }
        catch (Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError("Error al guardar las opiniones de cumplimiento: " + ex.Message);
            });
        }
    }

    /// <summary>
    /// Runs the download for the rows chosen by DownloadSettingSelection; each row gets a status
    /// string that the grid and the next run read.
    /// </summary>
    [RelayCommand]
    private async Task DownloadOpinionesCumplimientoAsync()
    {
        CanDownload = false;

        // An invalid or unverifiable license stops the run before any row is read.
        if (!await CheckStaticLicense())
        {
            ShowError("La licencia está caducada o no es válida. Por favor, actualice su licencia para continuar utilizando esta función.");
            CanDownload = true;
            return;
        }

        if (ScheduledDownloads.Count == 0)
        {
            return;
        }

        var pendingToDownload = new List<ScheduledDownloadModel>();

        if (DownloadSettingSelection == "Descargar Pendientes")
        {
            // A row counts as pending unless its status contains "Sí", which only a successful
            // download writes ("Sí - Opinión POSITIVA" or "NEGATIVA"). Error texts and an empty
            // status stay pending.
            pendingToDownload = [.. ScheduledDownloads.Where(x => !x.OpinionCumplimientoWasDownload.Contains("Sí"))];
        }

        if (DownloadSettingSelection == "Descargar Todo")
        {
            pendingToDownload = [.. ScheduledDownloads];
        }

        // In the selected-row mode with no selection, the user is asked to pick a client and
        // nothing runs.
        if (DownloadSettingSelection == "Descargar Seleccionado" && SelectedScheduledDownload == null)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowInfo("Debe seleccionar un cliente.");
            });

            CanDownload = true;
            return;
        }

        if (DownloadSettingSelection == "Descargar Seleccionado" && SelectedScheduledDownload != null)
        {
            pendingToDownload = [SelectedScheduledDownload];
        }

        // Filter pending list by license-allowed RFCs
        var authorizedToDownload = new List<ScheduledDownloadModel>();
        var skippedByLicense = 0;

        // Asks the license gate once per row and drops and counts rows whose RFC is not
        // authorized. For example, 5 chosen rows with 2 unauthorized leave 3 and show "2 RFC se
        // omitieron...".
        foreach (var scheduledDownload in pendingToDownload)
        {
            var isAuthorized = await _licenseGate.IsRfcAuthorizedAsync(scheduledDownload.Rfc);

            if (isAuthorized)
            {
                authorizedToDownload.Add(scheduledDownload);
            }
            else
            {
                skippedByLicense++;
            }
        }

        pendingToDownload = authorizedToDownload;

        if (skippedByLicense > 0)
        {
            ShowInfo($"{skippedByLicense} RFC se omitieron por no estar autorizados bajo su licencia actual.");
        }

        if (pendingToDownload.Count == 0)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowInfo("No se descargó ninguna opinión de cumplimiento.");
            });

            CanDownload = true;
            return;
        }

        try
        {
            ActualProcess = "Inicializando el navegador.";

            // One Playwright instance and one browser serve the whole run; using/await using
            // dispose them when the try block exits, including after an exception.
            using var playwright = await Playwright.CreateAsync();
            var browserLaunchOptions = GetLaunchOptions();
            await using var browser = await playwright.Chromium.LaunchAsync(browserLaunchOptions);

            var actualProgress = 0.0;

            foreach (var scheduledDownload in pendingToDownload)
            {
                // Counted before the row's work, so the percentage set at the end of the row
                // includes it.
                actualProgress += 1;
                ActualProcess = "Iniciando sesión con las credenciales de " + scheduledDownload.Rfc + " - " + scheduledDownload.Name;

                try
                {
                    // A fresh context per row keeps one RFC's cookies and session out of the next
                    // login. NoViewport lets the page take the maximized window size.
                    var context = await browser.NewContextAsync(new BrowserNewContextOptions
                    {
                        AcceptDownloads = true,
                        ViewportSize = ViewportSize.NoViewport
                    });

                    try
                    {
                        var page = await context.NewPageAsync();

                        var satLogin = new SatOpinionCumplimientoPage(page);

                        await satLogin.NavigateTo(_satLoginUrl);

                        await satLogin.LoginWithEfirma(scheduledDownload.CertRoute, scheduledDownload.PrivateKeyRoute, scheduledDownload.PrivateKeyPassword);

                        // A failed login leaves the status "Error de login" and moves on to the
                        // next row.
                        if (await satLogin.IsLoginSuccessful())
                        {
                            var filename = scheduledDownload.OpinionCumplimientoRoute ?? "";

                            // The route is used as the output folder itself. GetParent returns
                            // null for a root path, which is rejected here with a status message.
                            // The continue skips this row's progress update, but the next row's
                            // update covers it because the counter was already advanced.
                            var outputRoutePath = Directory.GetParent(filename);

                            if (outputRoutePath == null)
                            {
                                ShowWarning("La ruta para guardar la opinión de cumplimiento no es válida.");
                                scheduledDownload.OpinionCumplimientoWasDownload = "La ruta para guardar la opinión es inválida.";
                                continue;
                            }

                            // CreateDirectory also builds any missing parent folders.
                            if (!Directory.Exists(filename))
                            {
                                Directory.CreateDirectory(filename);
                            }

                            ActualProcess = $"Descargando la opinión de cumplimiento " +
                                            $"de {scheduledDownload.Rfc} - {scheduledDownload.Name}";

                            // Starts empty so a thrown download error falls through to the empty
                            // check below instead of ending the row.
                            var pdfBytes = Array.Empty<byte>();

                            try
                            {
                                pdfBytes = await satLogin.DownloadOpinionDeCumplimientoAsync();
                            }
                            catch (Exception ex)
                            {
                                ShowError("Error: " + ex.Message);
                            }

                            if (pdfBytes == null || pdfBytes.Length == 0)
                            {
                                ShowError($"Error de descarga: " + scheduledDownload.Name);
                                scheduledDownload.OpinionCumplimientoWasDownload = "Error de descarga.";
                                continue;
                            }

                            // The verdict comes from an ordinal, case-sensitive search for
                            // "POSITIVO" on any page. A PDF without that text, for any reason, is
                            // labelled NEGATIVA.
                            var word = "POSITIVO";
                            var isPositive = SearchInPdf(pdfBytes, word);
                            var result = string.Empty;

                            if (isPositive)
                            {
                                result = "POSITIVA";
                            }
                            else
                            {
                                result = "NEGATIVA";
                            }

                            // Names the file by today's date, the RFC and the verdict, as
                            // "yyyy-MM-dd RFC Opinión de Cumplimiento POSITIVA.pdf". A second run
                            // on the same day with the same verdict overwrites the earlier file.
                            filename = Path.Combine(filename, $"{DateTime.Now:yyyy-MM-dd} {scheduledDownload.Rfc} Opinión de Cumplimiento {result}.pdf");

                            await File.WriteAllBytesAsync(filename, pdfBytes);

                            // Throwing sends the row into the per-row catch below, which sets the
                            // status to "Error" and shows the message with the RFC.
                            if (!File.Exists(filename) || new FileInfo(filename).Length == 0)
                            {
                                scheduledDownload.OpinionCumplimientoWasDownload = $"El archivo PDF no fue creado o está vacío";
                                throw new FileNotFoundException($"El archivo PDF no fue creado o está vacío.", filename);
                            }

                            // This "Sí" prefix is what the pending filter looks for on later runs.
                            scheduledDownload.OpinionCumplimientoWasDownload = "Sí - Opinión " + result;
                        }
                        else
                        {
                            scheduledDownload.OpinionCumplimientoWasDownload = "Error de login";
                        }
                    }
                    finally
                    {
                        await context.DisposeAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in one row, including a PDF that PdfPig cannot open, is recorded
                    // here and the loop goes on with the next row.
                    scheduledDownload.OpinionCumplimientoWasDownload = "Error";

                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        ShowError($"Error con RFC {scheduledDownload.Rfc}: " + ex.Message);
                    });
                }

                // With 4 rows, for example, the bar moves to 25, 50, 75 and 100.
                OpinionDownloadProgress = (actualProgress / pendingToDownload.Count) * 100;
            }
        }
        catch (Exception ex)
        {
            ShowError("Error: " + ex.Message);
        }

        // Saved even after a browser-level error, so statuses set before it are kept.
        await SaveOpinionesCumplimientoAsync();

        await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            ShowSuccess("Proceso de descarga finalizado.");
        });

        // Returns the UI to its idle state after the run.
        CanDownload = true;
        OpinionDownloadProgress = 0;
        ActualProcess = "Listo para iniciar.";
    }

    /// <summary>
    /// Enabled only when a row is selected and its route is an existing folder.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenSelectedFolder))]
    private async Task OpenFolderAsync()
    {
        if (SelectedScheduledDownload == null)
        {
            return;
        }

        // UseShellExecute makes the shell open the folder path with its default handler instead of
        // running it as a program.
        Process.Start(new ProcessStartInfo(SelectedScheduledDownload.OpinionCumplimientoRoute)
        {
            UseShellExecute = true
        });
    }
    private bool CanOpenSelectedFolder()
    {
        return SelectedScheduledDownload != null && Directory.Exists(SelectedScheduledDownload.OpinionCumplimientoRoute);
    }

    /// <summary>
    /// Opens the PDF from memory and stops at the first page whose extracted text contains the
    /// word; true means it was found.
    /// </summary>
    private static bool SearchInPdf(byte[] pdfBytes, string word)
    {
        using var pdf = PdfDocument.Open(pdfBytes);

        foreach (var page in pdf.GetPages())
        {
            if (page.Text.Contains(word, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Headless follows ExecuteInBackground. The maximized start pairs with the NoViewport contexts
    /// so that pages fill the window.
    /// </summary>
    private BrowserTypeLaunchOptions GetLaunchOptions()
    {
        return new BrowserTypeLaunchOptions()
        {
            Headless = ExecuteInBackground,
            Args = ["--start-maximized", "--no-sandbox", "--disable-infobars"],
        };
    }
}
