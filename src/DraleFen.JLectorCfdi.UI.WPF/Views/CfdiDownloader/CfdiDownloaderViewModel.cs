/*
 * Requests, checks and downloads bulk CFDI packages from the SAT web service, and keeps a local
 * list of those requests. The property setters for dates, RFCs, certificate path and password
 * write straight into the DownloadParameters held by _webServiceSat, so that object is the shared
 * state every web-service call reads. The usual flow has five steps. The user picks a .pfx and
 * types its password, then chooses sent or received. Next they issue a request, which
 * DownloadRequestsService saves, and validate requests by hand or on a five-minute timer. Last,
 * they download a finished request, which writes the ZIPs, extracts them and renames each XML by
 * its UUID. After a download the in-memory model is written back to storage and the list is
 * reloaded from it; calls that may resume off the UI thread after ConfigureAwait(false) send their
 * messages and list changes through the application dispatcher.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Domain.Models;
using DraleFen.JDescargaCfdi.WebServiceSat;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;
using DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;
using Microsoft.Extensions.DependencyInjection;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;

internal partial class CfdiDownloaderViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the DownloadParameters that the setters below fill in and that the authenticate,
    /// request, validate and download calls read. It is built once in the constructor and, being
    /// readonly, is never replaced.
    /// </summary>
    private readonly WebServiceSat _webServiceSat;
    [ObservableProperty]
    private bool _canAutoQuery;
    [ObservableProperty]
    private bool _canDeleteRequest;
    [ObservableProperty]
    private bool _canQuery;
    [ObservableProperty]
    private bool _canRequest;
    [ObservableProperty]
    private bool _canRequestScheduledDownload;
    [ObservableProperty]
    private bool _descargarCfdi;
    [ObservableProperty]
    private bool _descargarMetadata;
    /// <summary>
    /// Countdown timer for automatic validation. Null means automatic validation is off, which
    /// ChangeTimeRemainingAsync checks after a validation round before restarting the cycle.
    /// </summary>
    private DispatcherTimer? _dispatcherTimer;
    private DateTime _fechaFinal;
    private DateTime _fechaInicial;
    [ObservableProperty]
    private bool _isDownloading;
    /// <summary>
    /// Maps status codes, held as strings, to the labels shown in the list.
    /// ShowDownloadRequestsAsync reads it forward and UpdateSelectedDownloadRequestModel searches
    /// it by label, so a repeated label would map back to the first matching code. It is filled by
    /// FillRequestStates in the constructor.
    /// </summary>
    private Dictionary<string, string> _requestStates;
    private bool _seBuscanEnviados;
    private bool _seBuscanRecibidos;
    private bool _seBuscanTodos;
    private DownloadRequestModel? _selectedDownloadRequest;
    [ObservableProperty]
    private bool _seUsaCertificado;
    [ObservableProperty]
    private bool _seUsaPfx;
    /// <summary>
    /// Time left before the next automatic validation, lowered by one second on each timer tick.
    /// </summary>
    private TimeSpan _time;
    [ObservableProperty]
    private int _tries;
    [ObservableProperty]
    private bool _useHack;
    private readonly IDialogService _dialogService = new DialogService();
    /// <summary>
    /// Resolved from the application's service provider when the view model is created;
    /// GetRequiredService throws if the license gate is not registered.
    /// </summary>
    private readonly ILicenseGateService _licenseGate = DraleFen.LectorCfdi.UI.WPF.App.AppHost.Services.GetRequiredService<ILicenseGateService>();
    /// <summary>
    /// Endpoint addresses and action identifiers for the four stages of the web service:
    /// authentication, request, request verification and package download. The constructor hands
    /// each pair to its own client object.
    /// </summary>
    private readonly string _authenticationUrl = "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/Autenticacion/Autenticacion.svc";
    private readonly string _authenticationAction = "http://DescargaMasivaTerceros.gob.mx/IAutenticacion/Autentica";
    private readonly string _requestUrl = "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/SolicitaDescargaService.svc";
    private readonly string _requestActionEmitidos = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaEmitidos";
    private readonly string _requestActionRecibidos = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaRecibidos";
    private readonly string _requestValidationUrl = "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/VerificaSolicitudDescargaService.svc";
    private readonly string _requestValidationAction = "http://DescargaMasivaTerceros.sat.gob.mx/IVerificaSolicitudDescargaService/VerificaSolicitudDescarga";
    private readonly string _requestDownloadUrl = "https://cfdidescargamasiva.clouda.sat.gob.mx/DescargaMasivaService.svc";
    private readonly string _requestDownloadAction = "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar";
    private string _contraseñaClavePrivada = string.Empty;
    [ObservableProperty]
    private string _fechaExpiracion = string.Empty;
    private string _pfxRoute = string.Empty;
    private string _rfcEmisor = string.Empty;
    private string _rfcReceptor = string.Empty;
    private string _rfcSolicitante = string.Empty;
    [ObservableProperty]
    private string _secondsToRetry = string.Empty;

    /// <summary>
    /// Bound list of stored requests for the current applicant RFC. ShowDownloadRequestsAsync
    /// rebuilds it from storage on the dispatcher thread.
    /// </summary>
    public ObservableCollection<DownloadRequestModel> DownloadRequestsModels { get; set; } = [];

    public CfdiDownloaderViewModel()
    {
        // The service gets a fresh DownloadParameters, which the property setters assigned below
        // start filling immediately.
        _webServiceSat = new WebServiceSat(
            new DownloadParameters(),
            new Authenticator(_authenticationUrl, _authenticationAction),
            new DownloadRequester(_requestUrl, _requestActionEmitidos, _requestActionRecibidos),
            new DownloadRequestChecker(_requestValidationUrl, _requestValidationAction),
            new RequestDownloader(_requestDownloadUrl, _requestDownloadAction));
        // The default range is the whole previous month, and going through the setters also writes
        // both dates into DownloadParameters. For example, on any day in March the range runs from
        // 1 February 00:00:00 to the last day of February 23:59:59.
        FechaInicial = GetFirstDayOfLastMonth();
        FechaFinal = GetLastDayOfLastMonth();
        SeUsaCertificado = true;
        DescargarCfdi = true;
        IsDownloading = true;
        CanDeleteRequest = false;
        SecondsToRetry = string.Empty;
        // Must run before any list load, because ShowDownloadRequestsAsync and
        // UpdateSelectedDownloadRequestModel read _requestStates.
        FillRequestStates();
        // Shows a zero countdown, which TimeSpan.ToString formats as 00:00:00.
        SecondsToRetry = TimeSpan.Zero.ToString();
        // Checks stored schedules in the background so construction does not wait; the result only
        // sets CanRequestScheduledDownload.
        Task.Run(ThereAreScheduleDownloads);
        // A command below raises each navigation event, and the handler forwards it to the base
        // class navigation using the target view model's name.
        GoToPfxCreation += async (_, _) => await NavigateFromChildViewModelAsync(nameof(PfxCreationViewModel));
        GoToScheduleDownloads += async (_, _) => await NavigateFromChildViewModelAsync(nameof(ScheduleDownloadsViewModel));
        GoToDownloadSchedulesViewModel += async (_, _) => await NavigateFromChildViewModelAsync(nameof(DownloadSchedulesViewModel));
        GoToExtractAndRenameXML += async (_, _) => await NavigateFromChildViewModelAsync(nameof(XmlExtractionViewModel));
    }

    /// <summary>
    /// Enables the scheduled-download command only when at least one schedule is stored.
    /// </summary>
    private async Task ThereAreScheduleDownloads()
    {
        CanRequestScheduledDownload = await ScheduledDownloadsService.HasAnyScheduledDownloadsAsync();
    }

    public event EventHandler<bool>? GoToExtractAndRenameXML;
    public event EventHandler<bool>? GoToPfxCreation;
    public event EventHandler<bool>? GoToScheduleDownloads;
    public event EventHandler<bool>? GoToDownloadSchedulesViewModel;
    public string ContraseñaClavePrivada
    {
        get => _contraseñaClavePrivada;
        set
        {
            _ = SetProperty(ref _contraseñaClavePrivada, value);

            // The certificate is opened only when a .pfx path is already set, so PfxRoute must be
            // assigned before the password; changing the path afterwards does not reopen it.
            if (!string.IsNullOrEmpty(ContraseñaClavePrivada) &&
                !string.IsNullOrEmpty(PfxRoute))
            {
                // RfcSolicitante has a private setter, so this is the only place in the class
                // where the applicant RFC is set, always from the certificate's out values.
                if (!CertificateHelper.TryOpenPfx(PfxRoute, ContraseñaClavePrivada,
                    out var rfc, out var exp))
                {
                    ShowError("Contraseña incorrecta o certificado no válido.");
                }
                RfcSolicitante = rfc;
                FechaExpiracion = exp;
            }

            // Si el usuario escribio su contraseña de la clave privada, seguramente
            // lo hizo intencionalmente, y eso quiere decir que usa su certificado,
            // haciendo que se activen los radiobuttons de "Solo Emitidos","Solo Recibidos"
            // y "Ambos", y picar el radiobutton "Ambos".
            if (!string.IsNullOrEmpty(ContraseñaClavePrivada))
            {
                SeBuscanTodos = true;
            }

            // Written on every change, including an empty password, so the service always holds
            // the current value.
            _webServiceSat.DownloadParameters.PrivateKeyPassword = _contraseñaClavePrivada;
        }
    }
    public DateTime FechaFinal
    {
        get => _fechaFinal;
        set
        {
            _ = SetProperty(ref _fechaFinal, value);

            // A date picked without a time arrives at midnight. It is moved to 23:59:59 so the
            // whole last day is included: a day at 00:00:00 becomes that day at 23:59:59. The
            // setter therefore raises its change notification twice.
            if (_fechaFinal.TimeOfDay == TimeSpan.Zero)
                _ = SetProperty(ref _fechaFinal, _fechaFinal.AddHours(23).AddMinutes(59).AddSeconds(59));

            // The sortable s format gives yyyy-MM-ddTHH:mm:ss with no offset.
            _webServiceSat.DownloadParameters.FinalDate = _fechaFinal.ToString("s");
        }
    }
    public DateTime FechaInicial
    {
        get => _fechaInicial;
        set
        {
            _ = SetProperty(ref _fechaInicial, value);
            _webServiceSat.DownloadParameters.InitialDate = _fechaInicial.ToString("s");
        }
    }
    public string PfxRoute
    {
        get => _pfxRoute;
        set
        {
            _ = SetProperty(ref _pfxRoute, value);

            // Both branches leave SeUsaCertificado true; only SeUsaPfx follows whether a path is
            // set.
            if (_pfxRoute.Length > 0)
            {
                SeUsaPfx = true;
                SeUsaCertificado = true;
            }
            else
            {
                SeUsaPfx = false;
                SeUsaCertificado = true;
            }

            _webServiceSat.DownloadParameters.PfxPath = _pfxRoute;
        }
    }
    public string RfcEmisor
    {
        get => _rfcEmisor;
        set
        {
            _ = SetProperty(ref _rfcEmisor, value);
            _webServiceSat.DownloadParameters.IssuerRfc = _rfcEmisor;
        }
    }
    public string RfcReceptor
    {
        get => _rfcReceptor;
        set
        {
            _ = SetProperty(ref _rfcReceptor, value);
            _webServiceSat.DownloadParameters.ReceiverRfc = _rfcReceptor;
        }
    }
    public string RfcSolicitante
    {
        get => _rfcSolicitante;
        private set
        {
            _ = SetProperty(ref _rfcSolicitante, value);
            _webServiceSat.DownloadParameters.ApplicantRfc = _rfcSolicitante;
        }
    }

    public bool SeBuscanEnviados
    {
        get => _seBuscanEnviados;
        set
        {
            _ = SetProperty(ref _seBuscanEnviados, value);

            // Only the change to true has an effect. The applicant RFC becomes the issuer and the
            // receiver is cleared, so RfcSolicitante should already come from the certificate.
            // Setting false leaves the RFCs and command flags unchanged.
            if (_seBuscanEnviados)
            {
                RfcEmisor = RfcSolicitante;
                RfcReceptor = "";
                CanRequest = true;
                CanQuery = true;
                CanAutoQuery = true;
            }
        }
    }
    public bool SeBuscanRecibidos
    {
        get => _seBuscanRecibidos;
        set
        {
            _ = SetProperty(ref _seBuscanRecibidos, value);

            // Mirror of SeBuscanEnviados: the applicant becomes the receiver and the issuer is
            // cleared.
            if (_seBuscanRecibidos)
            {
                RfcEmisor = "";
                RfcReceptor = RfcSolicitante;
                CanRequest = true;
                CanQuery = true;
                CanAutoQuery = true;
            }
        }
    }
    public bool SeBuscanTodos
    {
        get => _seBuscanTodos;
        set
        {
            _ = SetProperty(ref _seBuscanTodos, value);
            // Both RFC filters are cleared. Unlike the other two options, this one does not enable
            // the request or query commands.
            if (_seBuscanTodos)
            {
                RfcEmisor = "";
                RfcReceptor = "";
            }
        }
    }
    public DownloadRequestModel? SelectedDownloadRequestModel
    {
        get => _selectedDownloadRequest;
        set
        {
            _ = SetProperty(ref _selectedDownloadRequest, value);

            // Selecting a row sets IsDownloading false and enables deletion; clearing the
            // selection does the opposite.
            if (value is not null)
            {
                IsDownloading = false;
                CanDeleteRequest = true;
            }
            else
            {
                IsDownloading = true;
                CanDeleteRequest = false;
            }
        }
    }

    /// <summary>
    /// Names each extracted XML after the UUID attribute of its first TimbreFiscalDigital element,
    /// in upper case. The element is matched by local name, so any namespace prefix works. The file
    /// is copied into the XML folder, overwriting a file of the same name. A file without that
    /// element or attribute throws, and files after it are not copied.
    /// </summary>
    private static async Task CopyAndRenameXmlAsync(string xmlTempFolderPath, string xmlFolderPath)
    {
        var filesXml = Directory.GetFiles(xmlTempFolderPath, "*.xml");
        foreach (var xml in filesXml)
        {
            using var stream = File.OpenRead(xml);
            var xmlDocument = await System.Xml.Linq.XDocument.LoadAsync(stream, System.Xml.Linq.LoadOptions.None, default);
            var element = xmlDocument.Descendants().FirstOrDefault(n => n.Name.LocalName == "TimbreFiscalDigital") ?? throw new InvalidOperationException($"No pudo leerse el UUID del CFDI descargado por el Web Service. \"{xml}\"");
            var uuidAttribute = element.Attribute("UUID") ?? throw new InvalidOperationException($"No pudo leerse el UUID del CFDI descargado por el Web Service. \"{xml}\"");
            var fileName = uuidAttribute.Value.ToUpper() + ".xml";
            var destFile = Path.Combine(xmlFolderPath, fileName);
            File.Copy(xml, destFile, true);
        }
    }
    /// <summary>
    /// ZipFile.ExtractToDirectory without an overwrite flag throws if a file already exists at the
    /// destination, so each target folder must start empty, which RecreateDirectories ensures.
    /// </summary>
    private static void ExtractFiles(string destinationFolder, List<string> packages)
    {
        foreach (var package in packages)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(package, destinationFolder);
        }
    }
    /// <summary>
    /// Takes midnight on day 1 of the current month and moves it back one month; in January,
    /// AddMonths rolls to 1 December of the previous year.
    /// </summary>
    private static DateTime GetFirstDayOfLastMonth()
    {
        var now = DateTime.Now;
        return new DateTime(now.Year, now.Month, 1, 0, 0, 0).AddMonths(-1);
    }
    /// <summary>
    /// Takes 23:59:59 on day 1 of the current month and subtracts one day, which gives the last day
    /// of the previous month at 23:59:59. In March, for example, it lands on 28 or 29 February.
    /// </summary>
    private static DateTime GetLastDayOfLastMonth()
    {
        var now = DateTime.Now;
        return new DateTime(now.Year, now.Month, 1, 23, 59, 59).AddDays(-1);
    }
    /// <summary>
    /// Deleting and recreating empties any earlier download of the same request, so files from
    /// different runs never mix. Recreating XML also removes Temp inside it, and the third call
    /// then creates Temp again.
    /// </summary>
    private static void RecreateDirectories(string packagesDownloadPath, string xmlFolderPath, string xmlTempFolderPath)
    {
        RecreateDirectory(packagesDownloadPath);
        RecreateDirectory(xmlFolderPath);
        RecreateDirectory(xmlTempFolderPath);
    }
    private static void RecreateDirectory(string folder)
    {
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
    }

    /// <summary>
    /// Starts a one-second countdown from five minutes and one second. The first tick shows
    /// 00:05:00, and validation runs on the tick after the display reaches 00:00:00. Each call
    /// creates a new timer and turns CanAutoQuery off.
    /// </summary>
    [RelayCommand]
    private void AutomaticValidateRequest()
    {
        _time = new TimeSpan(0, 5, 1);
        _dispatcherTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _dispatcherTimer.Tick += ChangeTimeRemaining;
        _dispatcherTimer.Start();
        CanAutoQuery = false;
    }
    /// <summary>
    /// Must be async void to match the Tick event signature; ChangeTimeRemainingAsync catches its
    /// own validation errors.
    /// </summary>
    private async void ChangeTimeRemaining(object? sender, EventArgs e)
    {
        await ChangeTimeRemainingAsync();
    }
    private async Task ChangeTimeRemainingAsync()
    {
        // At zero, the timer is stopped and unhooked before validation starts, so no further ticks
        // arrive while the web service is awaited.
        if (_time == TimeSpan.Zero)
        {
            _dispatcherTimer!.Stop();
            _dispatcherTimer.Tick -= ChangeTimeRemaining;

            try
            {
                if (await ValidateAllRequestsAsync())
                {
                    // The list is reloaded, and Tries counted, only when every request validated
                    // and saved.
                    Tries++;
                    await ShowDownloadRequestsAsync();
                }
            }
            catch (Exception ex)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError(ex.Message));
            }

            // Solo si no se detuvo la comprobación automática mientras se validaba.
            if (_dispatcherTimer is not null)
                AutomaticValidateRequest();
        }
        else
        {
            // The c format gives hh:mm:ss, so after the second tick the display reads 00:04:59.
            _time = _time.Add(TimeSpan.FromSeconds(-1));
            SecondsToRetry = _time.ToString("c");
        }
    }

    [RelayCommand]
    private void CreatePfxFile()
    {
        GoToPfxCreation?.Invoke(this, true);
    }
    /// <summary>
    /// Needs a selected request. The row is removed from the list only when storage reports the
    /// delete succeeded, and the finally block restores the no-selection flags even on failure.
    /// </summary>
    [RelayCommand]
    private async Task DeleteRequestAsync()
    {
        try
        {
            var deleted = await DownloadRequestsService.DeleteRequestAsync(SelectedDownloadRequestModel!.RequestId);
            if (deleted)
                _ = DownloadRequestsModels.Remove(SelectedDownloadRequestModel);
        }
        catch (Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError(ex.Message));
        }
        finally
        {
            IsDownloading = true;
            CanDeleteRequest = false;
        }
    }
    /// <summary>
    /// Order matters here. DownloadCfdiAsync lowers the selected model's remaining downloads,
    /// UpdateSelectedDownloadRequestModel writes the model back to storage, and only then is the
    /// list reloaded from storage, so the new count appears.
    /// </summary>
    [RelayCommand]
    private async Task DownloadAsync()
    {
        var viewModel = new MessageViewModel
        {
            Title = "Descargando paquetes de XML (CFDI)",
            Message = "Este proceso puede tardar varios minutos, por favor espere...",
            ButtonCaption = "OK"
        };
        _dialogService.ShowDialog(viewModel);
        await DownloadCfdiAsync();
        await UpdateSelectedDownloadRequestModel();
        await ShowDownloadRequestsAsync();
        _dialogService.Close();
    }
    private async Task DownloadCfdiAsync()
    {
        // Every exit path below sets this back to false, except the early return when nothing is
        // selected.
        IsDownloading = true;

        if (SelectedDownloadRequestModel == null) 
            return;

        // Only requests whose label from _requestStates is Terminada can be downloaded.
        if (SelectedDownloadRequestModel.RequestStatus != "Terminada")
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                ShowInfo("Para descargar el paquete, el estatus de la solicitud debe ser \"Terminada\"."));
            IsDownloading = false;
            return;
        }

        try
        {
            try
            {
                // License validity and RFC authorization are checked before any package is
                // fetched. Returning here still runs the outer finally, but skips the
                // remaining-downloads update at the end.
                var status = await _licenseGate.GetCurrentStatusAsync();
                if (!status.IsValid)
                {
                    ShowError(status.Message ?? "La licencia está caducada o no es válida.");
                    return;
                }

                if (!await _licenseGate.IsRfcAuthorizedAsync(RfcSolicitante))
                {
                    ShowError($"Su licencia no autoriza a operar con el RFC {RfcSolicitante}.");
                    return;
                }

                // Package ids come from storage, where an earlier validation saved them; an empty
                // list means the request has to be validated again.
                var packagesFromId =
                    await DownloadRequestsService.GetPackagesId(SelectedDownloadRequestModel.RequestId);

                if (packagesFromId.Count == 0)
                {
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                        ShowInfo("No hay paquetes para descargar. Por favor intente comprobar nuevamente las solicitudes, para actualizar los paquetes a descargar."));
                    return;
                }

                // UseHack replaces the stored ids with forty new ones. Each is the first 36
                // characters of the first id plus a two-digit suffix from _01 to _40; for example,
                // i = 7 gives _07 and i = 23 gives _23.
                if (UseHack)
                {
                    var uuid = packagesFromId[0][..36];
                    packagesFromId.Clear();
                    for (var i = 1; i <= 40; i++)
                    {
                        if (i < 10)
                            packagesFromId.Add($"{uuid}_0{i}");
                        else
                            packagesFromId.Add($"{uuid}_{i}");
                    }
                }

                await PrepareFoldersAndDownloadAsync(packagesFromId);

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowSuccess("Paquete(s) descargado(s) con éxito.");
                    // Remaining license days are shown only when seven or fewer are left, and
                    // IsTrial picks the wording for a trial or a paid license.
                    if (status.DaysRemaining <= 7)
                    {
                        var remaining = status.IsTrial
                            ? $"\n\r{status.DaysRemaining} día(s) restante(s) de prueba gratuita."
                            : $"\n\r{status.DaysRemaining} día(s) restante(s) de licencia.";
                        ShowInfo(remaining);
                    }
                });
            }
            catch (Exception ex)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    IsDownloading = false;
                    ShowError(ex.Message);
                });
                // Returning from the catch skips the remaining-downloads update, so a failed
                // download leaves the local count unchanged.
                return;
            }
        }
        finally
        {
            IsDownloading = false;
        }

        // Reached only after a successful download.
        await SetRemainingDownloadsToSelectedDownload();
    }
    /// <summary>
    /// Fetches each package as base64 strings and writes each non-empty one to the package id in
    /// upper case plus .zip in the packages folder, collecting the paths for extraction. A reply of
    /// exactly one empty string counts as no package left and aborts the whole download; other
    /// empty strings are skipped.
    /// </summary>
    private async Task DownloadPackagesAsync(List<string> packagesFromId,
        string packagesDownloadPath, List<string> packages)
    {
        foreach (var packageId in packagesFromId)
        {
            var packagesBase64Strings =
                await _webServiceSat.DownloadBase64StringsAsync(packageId).ConfigureAwait(false);

            if (packagesBase64Strings.Count == 1 && packagesBase64Strings[0].Length == 0)
            {
                throw new InvalidOperationException("No hay paquetes para descargar. Probablemente se superaron las tres descargas permitidas de la solicitud. Puede solicitar una nueva descarga con un fecha distinta (puede ser un segundo).");
            }

            foreach (var packBase64String in packagesBase64Strings)
            {
                if (string.IsNullOrEmpty(packBase64String))
                    continue;

                var pack = Convert.FromBase64String(packBase64String);
                var filename = Path.Combine(packagesDownloadPath, $"{packageId.ToUpper()}.zip");
                await File.WriteAllBytesAsync(filename, pack).ConfigureAwait(false);
                packages.Add(filename);
            }
        }
    }
    [RelayCommand]
    private void ExtractAndRenameXML()
    {
        GoToExtractAndRenameXML?.Invoke(this, true);
    }
    /// <summary>
    /// Code 0 maps to an empty label; ShowDownloadRequestsAsync gives a null label to any code not
    /// listed here.
    /// </summary>
    private void FillRequestStates()
    {
        _requestStates = new Dictionary<string, string>
        {
            { "0", "" },
            { "1", "Aceptada" },
            { "2", "En proceso" },
            { "3", "Terminada" },
            { "4", "Error: Revisar Mensaje" },
            { "5", "Rechazada" },
            { "6", "Vencida" },
        };
    }
    /// <summary>
    /// The base folder depends on the applicant RFC in the current DownloadParameters, which comes
    /// from the loaded certificate, plus the selected request's sent/received value and its stored
    /// type string.
    /// </summary>
    private async Task<string> GetDownloadFolderAsync()
    {
        if (SelectedDownloadRequestModel == null)
            throw new InvalidOperationException("No se ha especificado un folder para descargar los CFDI");
        return await CfdiFolderPathHelper.GetWebServiceDownloadFolderAsync(
            _webServiceSat.DownloadParameters.ApplicantRfc,
            SelectedDownloadRequestModel.SentOrReceived,
            SelectedDownloadRequestModel.DownloadRequestType);
    }

    private async Task PrepareFoldersAndDownloadAsync(List<string> packagesFromId)
    {
        if (SelectedDownloadRequestModel == null)
            return;
        var folder = await GetDownloadFolderAsync();
        // Each request gets its own folder, named from its stored dates and id. Colons are
        // replaced with dots because Windows file names cannot contain them, so T00:00:00 becomes
        // T00.00.00.
        var destFolder = Path.Combine(folder, $"{SelectedDownloadRequestModel.InitialDate.Replace(':', '.')} " +
            $"- {SelectedDownloadRequestModel.FinalDate.Replace(':', '.')} " +
            $"- {SelectedDownloadRequestModel.RequestId.ToUpper()}\\");
        // Paquete(s) holds the ZIPs, XML receives the renamed files, and XML\Temp holds the raw
        // extraction.
        var packagesDownloadPath = Path.Combine(destFolder, "Paquete(s)\\");
        var xmlFolderPath = Path.Combine(destFolder, "XML\\");
        var xmlTempFolderPath = Path.Combine(destFolder, "XML\\Temp");
        RecreateDirectories(packagesDownloadPath, xmlFolderPath, xmlTempFolderPath);
        var packages = new List<string>();

        await DownloadPackagesAsync(packagesFromId, packagesDownloadPath, packages).ConfigureAwait(false);

        // The branch is chosen by the base folder path. For METADATA, the ZIP contents go straight
        // into the request folder, the XML folder is removed, and the request folder is opened in
        // the shell.
        if (folder.Contains("METADATA"))
        {
            ExtractFiles(destFolder, packages);
            Directory.Delete(xmlFolderPath, true);

            ProcessStartInfo startInfo = new(destFolder)
            {
                UseShellExecute = true,
            };
            Process.Start(startInfo);

            return;
        }
        else if (folder.Contains("CFDI"))
        {
            // For CFDI, the ZIPs go to Temp, each XML is then copied to the XML folder under its
            // UUID, and Temp is deleted. If the path contains neither word, nothing is extracted,
            // Temp stays empty, and the empty XML folder is opened.
            ExtractFiles(xmlTempFolderPath, packages);
        }

        await CopyAndRenameXmlAsync(xmlTempFolderPath, xmlFolderPath);
        Directory.Delete(xmlTempFolderPath, true);

        // With UseShellExecute, the folder opens in the system's default file manager.
        ProcessStartInfo xmlStartInfo = new(xmlFolderPath)
        {
            UseShellExecute = true,
        };
        Process.Start(xmlStartInfo);
    }
    [RelayCommand]
    private async Task RequestDownloadAsync()
    {
        // The command stays disabled while it runs, and every early return below turns it back on.
        CanRequest = false;
        IsDownloading = true;

        if (FechaInicial > FechaFinal)
        {
            ShowWarning("La fecha inicial no debe ser más reciente que la fecha final.");
            CanRequest = true;
            IsDownloading = false;
            return;
        }

        // SeBuscanTodos alone does not pass this check; SeBuscanEnviados or SeBuscanRecibidos must
        // be true.
        if (!SeBuscanEnviados && !SeBuscanRecibidos)
        {
            ShowWarning("Por favor indique si desea descargar los XML emitidos o recibidos.");
            CanRequest = true;
            IsDownloading = false;
            return;
        }

        // If both types are checked, Metadata is assigned last and wins. If neither is checked,
        // the previous RequestType stays.
        if (DescargarCfdi)
        {
            _webServiceSat.DownloadParameters.RequestType = DownloadParameters.DownloadRequestType.Cfdi;
        }

        if (DescargarMetadata)
        {
            _webServiceSat.DownloadParameters.RequestType = DownloadParameters.DownloadRequestType.Metadata;
        }

        // If both flags are true, Recibidos is assigned last and wins.
        if (SeBuscanEnviados)
        {
            _webServiceSat.DownloadParameters.SentOrReceived = "Enviados";
        }

        if (SeBuscanRecibidos)
        {
            _webServiceSat.DownloadParameters.SentOrReceived = "Recibidos";
        }

        try
        {
            var requestDownload =
                await _webServiceSat.DownloadRequestAsync().ConfigureAwait(false);

            // The returned record is stamped with values that later code relies on. These are the
            // id in upper case and the sent/received value. They also include the enum name in
            // upper case (Cfdi becomes CFDI) and the local request time in s format.
            requestDownload.RequestId =
                requestDownload.RequestId.ToUpper();
            requestDownload.SentOrReceived =
                _webServiceSat.DownloadParameters.SentOrReceived;
            requestDownload.DownloadRequestType =
                _webServiceSat.DownloadParameters.RequestType.ToString().ToUpper();
            requestDownload.RequestDate =
                DateTime.Now.ToString("s");

            var saved = await DownloadRequestsService.SaveDownloadRequestAsync(requestDownload).ConfigureAwait(false);

            if (saved)
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowSuccess($"Solicitud guardada: {requestDownload.RequestId}"));
        }
        catch (Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError(ex.Message));
        }
        finally
        {
            CanRequest = true;
            IsDownloading = false;
        }

        // The list is reloaded even when the request failed, inside its own try so a load error is
        // reported separately.
        try
        {
            await ShowDownloadRequestsAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError(ex.Message));
        }
    }
    [RelayCommand]
    private void ScheduleDownloads()
    {
        GoToScheduleDownloads?.Invoke(this, true);
    }
    [RelayCommand]
    private void DownloadSchedules()
    {
        GoToDownloadSchedulesViewModel?.Invoke(this, true);
    }
    /// <summary>
    /// Going through the PfxRoute setter sends the path to DownloadParameters and updates the pfx
    /// flags.
    /// </summary>
    [RelayCommand]
    private void SearchPfx()
    {
        PfxRoute = PathPicker.ShowSelectFileDialog(
            "Seleccione el archivo .pfx",
            "Archivos pfx (*.pfx)|*.pfx");
    }
    /// <summary>
    /// Lowers the selected model's remaining downloads by one, never below zero: 3 becomes 2, and 1
    /// and 0 both become 0. Only the in-memory model changes; DownloadAsync saves it through
    /// UpdateSelectedDownloadRequestModel. A non-numeric value shows an error and leaves the count
    /// as it was.
    /// </summary>
    private async Task SetRemainingDownloadsToSelectedDownload()
    {
        if (SelectedDownloadRequestModel == null)
            return;

        if (!int.TryParse(SelectedDownloadRequestModel.RemainingDownloads, out var remainingDownloads))
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError("No pudo actualizarse la cantidad de descargas restantes de la solicitud de descarga."));
            return;
        }

        var newRemainingDownloads = remainingDownloads - 1;
        if (newRemainingDownloads <= 0)
            SelectedDownloadRequestModel.RemainingDownloads = "0";
        else
            SelectedDownloadRequestModel.RemainingDownloads = newRemainingDownloads.ToString();
    }
    /// <summary>
    /// Runs the load on the thread pool; ShowDownloadRequestsAsync sends its own list changes to
    /// the dispatcher.
    /// </summary>
    [RelayCommand]
    private async Task ShowDownloadRequests()
    {
        await Task.Run(ShowDownloadRequestsAsync).ConfigureAwait(false);
    }
    /// <summary>
    /// Loads the stored requests for the applicant RFC now in DownloadParameters, then rebuilds the
    /// bound list on the dispatcher thread, because the view is bound to it.
    /// </summary>
    private async Task ShowDownloadRequestsAsync()
    {
        List<DownloadRequest> downloadRequestsFromDb;
        try
        {
            downloadRequestsFromDb =
            await DownloadRequestsService.GetDownloadRequestsAsync(_webServiceSat.DownloadParameters.ApplicantRfc).ConfigureAwait(false);

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                DownloadRequestsModels.Clear();
                foreach (var downloadRequest in downloadRequestsFromDb)
                {
                    // The numeric status becomes its label; a code missing from _requestStates
                    // gives null.
                    var downloadRequestModel = new DownloadRequestModel
                    {
                        RequestId = downloadRequest.RequestId,
                        DownloadCount = downloadRequest.DownloadCount,
                        RequestStatus = _requestStates.GetValueOrDefault(downloadRequest.RequestStatus.ToString()),
                        StatusCode = downloadRequest.StatusCode,
                        RequestStatusCode = downloadRequest.RequestStatusCode,
                        Message = downloadRequest.Message,
                        DownloadPackages = downloadRequest.DownloadPackages,
                        ApplicantRfc = downloadRequest.ApplicantRfc,
                        InitialDate = downloadRequest.InitialDate,
                        FinalDate = downloadRequest.FinalDate,
                        PrivateKeyPassword = downloadRequest.PrivateKeyPassword,
                        PfxPath = downloadRequest.PfxPath,
                        DownloadRequestType = downloadRequest.DownloadRequestType,
                        RequestDate = downloadRequest.RequestDate,
                        SentOrReceived = downloadRequest.SentOrReceived,
                        RemainingDownloads = downloadRequest.RemainingDownloads,
                        XmlDownloadFolder = downloadRequest.XmlDownloadFolder,
                        IsDownloaded = downloadRequest.IsDownloaded,
                        WasSent = downloadRequest.WasSent,
                    };

                    DownloadRequestsModels.Add(downloadRequestModel);
                }

                // Query commands are enabled only when the reloaded list has at least one request.
                CanQuery = false;
                CanAutoQuery = false;

                if (DownloadRequestsModels.Count > 0)
                {
                    CanQuery = true;
                    CanAutoQuery = true;
                }
            });
        }
        catch(Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError("No pudieron recuperarse las solicitudes de descargas.Compruebe la base de datos.\n" + ex.Message));
        }
    }
    /// <summary>
    /// Setting the field to null also tells a validation round already in progress not to restart
    /// the countdown.
    /// </summary>
    [RelayCommand]
    private void StopAutomaticValidateRequest()
    {
        if (_dispatcherTimer is null)
            return;
        _dispatcherTimer.Stop();
        _dispatcherTimer.Tick -= ChangeTimeRemaining;
        _dispatcherTimer = null;
        SecondsToRetry = TimeSpan.Zero.ToString();
        CanAutoQuery = true;
    }
    /// <summary>
    /// Reads the stored record, overwrites its fields with the selected model's values, and saves
    /// it; if the record is not found, nothing is saved. The status label is turned back into its
    /// code by searching _requestStates, and a label with no match leaves the stored code
    /// unchanged.
    /// </summary>
    private async Task UpdateSelectedDownloadRequestModel()
    {
        if (SelectedDownloadRequestModel == null)
        {
            IsDownloading = false;
            return;
        }

        var downloadRequest = await DownloadRequestsService.GetDownloadRequestAsync(SelectedDownloadRequestModel.RequestId);

        if (downloadRequest == null)
            return;

        downloadRequest.ApplicantRfc = SelectedDownloadRequestModel.ApplicantRfc;
        downloadRequest.InitialDate = SelectedDownloadRequestModel.InitialDate;
        downloadRequest.FinalDate = SelectedDownloadRequestModel.FinalDate;
        downloadRequest.DownloadCount = SelectedDownloadRequestModel.DownloadCount;

        foreach (var (key, value) in _requestStates)
        {
            if (value == SelectedDownloadRequestModel.RequestStatus)
            {
                downloadRequest.RequestStatus = int.Parse(key);
                break;
            }
        }

        downloadRequest.StatusCode = SelectedDownloadRequestModel.StatusCode;
        downloadRequest.RequestStatusCode = SelectedDownloadRequestModel.RequestStatusCode;
        downloadRequest.PfxPath = SelectedDownloadRequestModel.PfxPath;
        downloadRequest.PrivateKeyPassword = SelectedDownloadRequestModel.PrivateKeyPassword;
        downloadRequest.Message = SelectedDownloadRequestModel.Message;
        downloadRequest.DownloadPackages = SelectedDownloadRequestModel.DownloadPackages;
        downloadRequest.DownloadRequestType = SelectedDownloadRequestModel.DownloadRequestType;
        downloadRequest.RequestDate = SelectedDownloadRequestModel.RequestDate;
        downloadRequest.SentOrReceived = SelectedDownloadRequestModel.SentOrReceived;
        downloadRequest.RemainingDownloads = SelectedDownloadRequestModel.RemainingDownloads;
        downloadRequest.XmlDownloadFolder = SelectedDownloadRequestModel.XmlDownloadFolder;
        downloadRequest.IsDownloaded = SelectedDownloadRequestModel.IsDownloaded;
        downloadRequest.WasSent = SelectedDownloadRequestModel.WasSent;

        _ = await DownloadRequestsService.SaveDownloadRequestAsync(downloadRequest);
    }
    /// <summary>
    /// Starts false for an empty list, so with no requests it reports failure. Each request is
    /// validated, then saved as a merged record: status fields from the web service, everything
    /// else from the list model. A failed save makes the result false but the loop goes on; an
    /// exception stops the loop, shows its message and returns false.
    /// </summary>
    private async Task<bool> ValidateAllRequestsAsync()
    {
        var validated = DownloadRequestsModels.Count > 0;
        try
        {
            foreach (var downloadRequestModel in DownloadRequestsModels)
            {
                var requestValidation = await _webServiceSat.ValidateRequestAsync(downloadRequestModel.RequestId).ConfigureAwait(false);

                validated &= await DownloadRequestsService.SaveDownloadRequestAsync(
                    new DownloadRequest
                    {
                        RequestId = requestValidation.RequestId,
                        DownloadCount = requestValidation.DownloadCount,
                        RequestStatus = requestValidation.RequestStatus,
                        StatusCode = requestValidation.StatusCode,
                        RequestStatusCode = requestValidation.RequestStatusCode,
                        Message = requestValidation.Message,
                        DownloadPackages = requestValidation.DownloadPackages,
                        ApplicantRfc = downloadRequestModel.ApplicantRfc,
                        InitialDate = downloadRequestModel.InitialDate,
                        FinalDate = downloadRequestModel.FinalDate,
                        PrivateKeyPassword = downloadRequestModel.PrivateKeyPassword,
                        PfxPath = downloadRequestModel.PfxPath,
                        DownloadRequestType = downloadRequestModel.DownloadRequestType,
                        RequestDate = downloadRequestModel.RequestDate,
                        SentOrReceived = downloadRequestModel.SentOrReceived,
                        RemainingDownloads = downloadRequestModel.RemainingDownloads,
                        XmlDownloadFolder = downloadRequestModel.XmlDownloadFolder,
                        IsDownloaded = downloadRequestModel.IsDownloaded,
                        WasSent = downloadRequestModel.WasSent,
                    }
                    ).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError(ex.Message));
            return false;
        }

        return validated;
    }
    /// <summary>
    /// Query commands are off while validating. A false result, including an empty list, shows a
    /// connection error; the list is still reloaded and the info message still shown before the
    /// commands are re-enabled.
    /// </summary>
    [RelayCommand]
    private async Task ValidateRequestsAsync()
    {
        CanQuery = false;
        CanAutoQuery = false;
        if (!await ValidateAllRequestsAsync().ConfigureAwait(false))
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowError("Una o más solicitudes no pudieron validarse.\nCompruebe su conexión a Internet o intente más tarde."));
        }
        await ShowDownloadRequestsAsync().ConfigureAwait(false);
        await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () => ShowInfo("Solicitudes comprobadas."));
        CanQuery = true;
        CanAutoQuery = true;
    }

    /// <summary>
    /// Nothing happens on load or unload; the request list fills only when
    /// ShowDownloadRequestsAsync is called.
    /// </summary>
    public override Task OnLoadAsync() => Task.CompletedTask;

    public override Task OnUnloadAsync() => Task.CompletedTask;
}
