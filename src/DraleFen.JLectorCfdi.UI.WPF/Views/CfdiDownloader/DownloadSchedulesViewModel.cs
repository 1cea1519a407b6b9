/*
 * Drives a screen that lists scheduled bulk downloads of CFDI from the SAT web service and moves
 * each one through four stages: request, validate, download and export to Excel. Rows in
 * ScheduledDownloads are rebuilt from stored schedules and stored requests after almost every
 * command, so the stored records, not the in-memory rows, carry state between stages. Requests and
 * validations run concurrently across rows, while downloads and Excel exports run one row at a
 * time. A license check gates downloading and exporting, and CanExecute is turned off while a
 * command runs and back on when it ends.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Domain.Models;
using DraleFen.JDescargaCfdi.WebServiceSat;
using DraleFen.JDescargaCfdi.WebServiceSat.Helpers;
using DraleFen.JLectorCfdi.CfdiStatus;
using DraleFen.JLectorCfdi.Comparers;
using DraleFen.JLectorCfdi.Models;
using DraleFen.JLectorCfdi.Reports;
using DraleFen.JLectorCfdi.Reports.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;
using Microsoft.Extensions.DependencyInjection;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using App = DraleFen.LectorCfdi.UI.WPF.App;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;

internal partial class DownloadSchedulesViewModel : ViewModelBase
{
    /// <summary>
    /// Sets the fixed service endpoints and spreadsheet column positions, starts with an empty row
    /// list, and wires the return event to navigation.
    /// </summary>
    public DownloadSchedulesViewModel()
    {
        // Resolves the license service from the application host, so App.AppHost must already be
        // built when this view model is created.
        _licenseGate = App.AppHost!.Services.GetRequiredService<ILicenseGateService>();
        _gasolineServiceKey = "151015";
        _royaltiesKey = "80121604";
        // Worksheet column indexes are one-based as EPPlus expects, so 1 is column A and 3 is
        // column C, where loaded data begins.
        _shortDateColumn = 1;
        _paymentDateColumn = 2;
        _uuidColumn = 3;
        _emitterRfcColumn = 4;
        _receiverRfcColumn = 7;
        _invoiceUseColumn = 13;
        _invoiceTypeColumn = 14;
        _conceptsColumn = 18;
        _subtotalColumn = 22;
        _vatExemptColumn = 54;
        _totalColumn = 57;
        _checkColumn = 62;
        _paymentWayColumn = 63;
        _globalInformationYearColumn = 78;
        _webServiceSatCodes = new WebServiceSatCodes();
        _authenticationUrl =
            "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/Autenticacion/Autenticacion.svc";
        _authenticationAction =
            "http://DescargaMasivaTerceros.gob.mx/IAutenticacion/Autentica";
        _requestActionEmitidos =
            "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaEmitidos";
        _requestActionRecibidos =
            "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescargaRecibidos";
        _requestValidationUrl =
            "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/VerificaSolicitudDescargaService.svc";
        _requestValidationAction =
            "http://DescargaMasivaTerceros.sat.gob.mx/IVerificaSolicitudDescargaService/VerificaSolicitudDescarga";
        _requestDownloadUrl =
            "https://cfdidescargamasiva.clouda.sat.gob.mx/DescargaMasivaService.svc";
        _requestDownloadAction =
            "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar";
        _requestUrl =
            "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/SolicitaDescargaService.svc";

        // Starts empty and stays empty until OnLoadAsync fills it, so commands run before loading
        // act on no rows.
        _scheduledDownloads = [];

        // These three texts are compared literally in SendToExcel, so any change here must also be
        // made there.
        CopySettings = [
            "Aún no enviados",
            "Seleccionado",
            "Todos"
        ];
        // Handles the view model's own return event by navigating to the downloader view, so
        // raising the event is all ReturnToCfdiDownloader has to do.
        ReturnToCfdiDownloaderView += async (_, _) => await NavigateFromChildViewModelAsync(nameof(CfdiDownloaderViewModel));
    }

    /// <summary>
    /// Picks which side of a request the taxpayer RFC fills: Enviados sets the issuer RFC and
    /// Recibidos sets the receiver RFC.
    /// </summary>
    public enum EnviadosORecibidos
    {
        /// <summary>
        /// Its ToString value "Enviados" is stored as SentOrReceived and later compared as text in
        /// ExportExcelReport.
        /// </summary>
        Enviados,
        Recibidos
    }

    /// <summary>
    /// The bool argument is not read by the handler attached in the constructor.
    /// </summary>
    public event EventHandler<bool>? ReturnToCfdiDownloaderView;

    /// <summary>
    /// Used only by CheckStaticLicense, which gates downloading and Excel export.
    /// </summary>
    private readonly ILicenseGateService _licenseGate;
    /// <summary>
    /// Searched for as plain text inside the concepts cell by IsGasolinePaidWithCash.
    /// </summary>
    private readonly string _gasolineServiceKey;
    /// <summary>
    /// Searched for as plain text inside the concepts cell by IsExemptIncomeFromRoyalties.
    /// </summary>
    private readonly string _royaltiesKey;
    private readonly int _shortDateColumn;
    private readonly int _paymentDateColumn;
    private readonly int _uuidColumn;
    private readonly int _emitterRfcColumn;
    private readonly int _receiverRfcColumn;
    private readonly int _invoiceUseColumn;
    private readonly int _invoiceTypeColumn;
    private readonly int _conceptsColumn;
    private readonly int _subtotalColumn;
    private readonly int _vatExemptColumn;
    private readonly int _totalColumn;
    private readonly int _checkColumn;
    private readonly int _paymentWayColumn;
    private readonly int _globalInformationYearColumn;
    /// <summary>
    /// Maps numeric service codes held as strings to display text, both for request states and for
    /// verification codes.
    /// </summary>
    private readonly WebServiceSatCodes _webServiceSatCodes;

    // WebService SAT Urls
    private readonly string _authenticationUrl;
    /// <summary>
    /// SOAP action that is paired with the authentication URL when building the Authenticator.
    /// </summary>
    private readonly string _authenticationAction;
    /// <summary>
    /// The requester receives both actions and picks one depending on whether the parameters carry
    /// an issuer or a receiver RFC.
    /// </summary>
    private readonly string _requestActionEmitidos;
    private readonly string _requestActionRecibidos;
    /// <summary>
    /// Endpoint and action used by ValidateRequestAsync to check the state of an existing request.
    /// </summary>
    private readonly string _requestValidationUrl;
    private readonly string _requestValidationAction;
    /// <summary>
    /// Endpoint and action used to fetch the package contents as base64 text.
    /// </summary>
    private readonly string _requestDownloadUrl;
    private readonly string _requestDownloadAction;
    private readonly string _requestUrl;

    // ViewModel properties
    [ObservableProperty] 
    private ObservableCollection<DownloadScheduleModel> _scheduledDownloads;
    [ObservableProperty] 
    private string _sendingOption;
    [ObservableProperty] 
    private bool _canExecute;
    [ObservableProperty] 
    private bool _canDelete;


    /// <summary>
    /// Start of the query period. Every reload resets it to the first day of the previous month.
    /// </summary>
    private DateTime _initialDate;
    public DateTime InitialDate 
    { 
        get => _initialDate; 
        set => SetProperty(ref _initialDate, value); 
    }
    
    private DateTime _finalDate;
    /// <summary>
    /// End of the query period. A value at midnight is pushed to 23:59:59 of the same day, so a
    /// date picked without a time still covers the whole day.
    /// </summary>
    public DateTime FinalDate 
    { 
        get => _finalDate;
        set
        {
            SetProperty(ref _finalDate, value);
            // Only a value exactly at midnight is changed. A value such as 10:00 is left as it is.
            if (_finalDate.TimeOfDay == TimeSpan.Zero)
            {
                // Adding 23 h, 59 min and 59 s to midnight gives one second before the next
                // midnight.
                var endOfDay = _finalDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                // The second SetProperty raises change notice again with the adjusted value, so
                // the bound control shows 23:59:59.
                SetProperty(ref _finalDate, endOfDay);
            }
        }
    }
    
    private DownloadScheduleModel? _selectedSchedule;
    /// <summary>
    /// The row picked in the grid. Setting it also turns CanDelete on or off, and commands clear it
    /// before they rebuild the rows.
    /// </summary>
    public DownloadScheduleModel? SelectedSchedule 
    { 
        get => _selectedSchedule; 
        set 
        { 
            SetProperty(ref _selectedSchedule, value); 
            // CanDelete simply tracks whether a row is selected.
            if (SelectedSchedule != null) CanDelete = true; 
            else CanDelete = false; 
        } 
    }

    public List<string> CopySettings { get; }

    /// <summary>
    /// Rebuilds the row list from storage and resets the date range to the previous month. The rows
    /// are cleared first, so if loading fails the list stays empty.
    /// </summary>
    private async Task LoadScheduledDownloadsAsync()
    {
        ScheduledDownloads.Clear();

        try
        {
            // Schedules and their requests are read one after another, so a schedule with many
            // requests simply adds several rows.
            var schedules = await ScheduledDownloadsService
                .GetAllScheduledDownloadsAsync();

            // Los esquemas se cargan uno por uno y luego se cargan los request para cada uno,
            // ligados a ese schedule por su respectivo rfc.
            foreach (var schedule in schedules)
            {
                var requests = await DownloadRequestsService
                    .GetDownloadRequestsAsync(schedule.Rfc);

                // A schedule that has no stored request still gets one row, so it can be requested
                // later. RequestId is empty on that row, which is what the request step checks.
                if (requests.Count == 0)
                {
                    ScheduledDownloads.Add(CreateDownloadScheduleModel(schedule));
                }

                // Each stored request becomes its own row. Requesting both issued and received
                // CFDI therefore gives two rows for one RFC.
                foreach (var request in requests)
                {
                    ScheduledDownloads.Add(
                        CreateDownloadScheduleModel(schedule, request));
                }
            }

            // These resets run after every reload, so a period the user typed is replaced once any
            // command refreshes the list.
            InitialDate = GetFirstDayOfLastMonth();
            // The first day of the current month at 23:59:59, minus one day, is the last day of
            // the previous month at 23:59:59.
            FinalDate = GetLastDayOfLastMonth(); // Un segundo antes de la media noche.
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError($"Error al recuperar las descargas: {ex.Message}");
            });
        }
    }

    // Se llama solo cuando no hay una solicitud de Web Service realizada.
    private static DownloadScheduleModel CreateDownloadScheduleModel(
        ScheduledDownload schedule)
    {
        // Copies only the schedule fields. All request fields keep their defaults, and an empty
        // RequestId is what marks the row as not yet requested.
        return new DownloadScheduleModel
        {
            Rfc = schedule.Rfc,
            Name = schedule.Name,
            PfxRoute = schedule.PfxRoute,
            PrivateKeyPassword = schedule.PrivateKeyPassword,
            IssuedExcelWorkbookRoute = schedule.IssuedExcelWorkbookRoute,
            IssuedSheet = schedule.IssuedSheet,
            ReceivedExcelWorkbookRoute = schedule.ReceivedExcelWorkbookRoute,
            ReceivedSheet = schedule.ReceivedSheet,
            RowNumber = schedule.RowNumber,
            IsValid = schedule.IsValid,
            Message = schedule.Message
        };
    }

    // Se llama cuando ya existe la solicitud de Web Service realizada.
    private DownloadScheduleModel CreateDownloadScheduleModel(
        ScheduledDownload schedule,
        DownloadRequest request)
    {
        // Merges a schedule with one of its requests. The request's own applicant RFC is used as
        // the row RFC instead of the schedule RFC.
        return new DownloadScheduleModel
        {
            // Valores de la programación.
            Rfc = request.ApplicantRfc,
            Name = schedule.Name,
            PfxRoute = schedule.PfxRoute,
            PrivateKeyPassword = schedule.PrivateKeyPassword,
            IssuedExcelWorkbookRoute = schedule.IssuedExcelWorkbookRoute,
            IssuedSheet = schedule.IssuedSheet,
            ReceivedExcelWorkbookRoute = schedule.ReceivedExcelWorkbookRoute,
            ReceivedSheet = schedule.ReceivedSheet,
            RowNumber = schedule.RowNumber,
            IsValid = schedule.IsValid,
            Message = schedule.Message,
            // Valores de la solicitud.
            DownloadRequestId = request.DownloadRequestId,
            RequestId = request.RequestId,
            DownloadCount = request.DownloadCount,
            RequestStatus = _webServiceSatCodes.RequestStates[request.RequestStatus.ToString()],
            StatusCode = request.StatusCode,
            RequestStatusCode = request.RequestStatusCode,
            PackageMessage = request.Message,
            DownloadPackages = new ObservableCollection<DownloadPackage>(request.DownloadPackages),
            ApplicantRfc = request.ApplicantRfc,
            InitialDate = request.InitialDate,
            FinalDate = request.FinalDate,
            PfxPath = request.PfxPath,
            DownloadRequestType = request.DownloadRequestType,
            RequestDate = request.RequestDate,
            SentOrReceived = request.SentOrReceived,
            RemainingDownloads = request.RemainingDownloads,
            XmlDownloadFolder = request.XmlDownloadFolder,
            IsDownloaded = request.IsDownloaded,
            WasSent = request.WasSent,
        };
    }

    /// <summary>
    /// Command that checks the dates and every certificate, then sends new requests for rows that
    /// have none, and reloads the rows.
    /// </summary>
    [RelayCommand]
    private async Task RequestDownloads()
    {
        CanExecute = false;
        // Cleared because the reload at the end replaces every row object, so the old selection
        // would point to a row that no longer exists.
        SelectedSchedule = null;

        // The finally block turns CanExecute back on on every path, including the early returns
        // after a failed check.
        try
        {
            // Validación de que las fechas sean válidas.
            if (!await AreDatesValid())
            {
                return;
            }

            // Validación de la clave privada, validación de vigencia, validación de rfc.
            if (!await ValidateAllPfxFiles())
            {
                return;
            }

            // Todas las solicitudes.
            await CreateAllDownloadRequestsAsync();

            // Se actualizan los valores de las descargas que aparecerán en la vista actual.
            await UpdateScheduleDownloadsAsync();

            // Aviso
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowInfo("Descargas solicitadas");
            });
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError($"Error al solicitar las descargas: {ex.Message}");
            });
        }
        finally
        {
            CanExecute = true;
        }
    }

    /// <summary>
    /// Goes through every row with up to 50 rows at a time, and for each unrequested row sends the
    /// issued and the received request together.
    /// </summary>
    private async Task CreateAllDownloadRequestsAsync()
    {
        // La información para solicitar una descarga la toma de
        // ScheduledDownloads.
        await Parallel.ForEachAsync(
            ScheduledDownloads,
            new ParallelOptions { MaxDegreeOfParallelism = 50 },
            async (downloadModel, _) =>
            {
                // Solo se solicita cuando aún no hay una solicitud al web service.
                if (!string.IsNullOrEmpty(downloadModel.RequestId)) return;

                await Task.WhenAll(
                    RequestDownload(
                        EnviadosORecibidos.Enviados, downloadModel),
                    RequestDownload(
                        EnviadosORecibidos.Recibidos, downloadModel));
            });
    }

    /// <summary>
    /// Refreshing the rows is just a full reload from storage.
    /// </summary>
    private async Task UpdateScheduleDownloadsAsync()
    {
        await LoadScheduledDownloadsAsync();
    }

    /// <summary>
    /// Sends one request for one side of a row and stores the result. On failure the row messages
    /// show the error and the exception is not passed on.
    /// </summary>
    private async Task RequestDownload(
        EnviadosORecibidos enviadosORecibidos,
        DownloadScheduleModel model)
    {
        // The period comes from the view model's current InitialDate and FinalDate, not from the
        // row.
        var downloadParameters = 
            GetParametersToRequestDownload(enviadosORecibidos, model);

        var webServiceSat = GetWebServiceSat(downloadParameters);

        try
        {
            // Se solicita la descarga a Web Service.
            downloadParameters.SentOrReceived = enviadosORecibidos.ToString();
            // ConfigureAwait(false) lets the rest of this method, including the row updates and
            // ShowError, run on a pool thread.
            var request = await webServiceSat.DownloadRequestAsync().ConfigureAwait(false);
            // Request ids are stored in upper case. Folder names and package file names built
            // later also use upper case.
            request.RequestId = request.RequestId.ToUpper();
            request.SentOrReceived = enviadosORecibidos.ToString();
            // Stored in upper case, for example "CFDI", because GetDownloadFolderAsync later uses
            // this text to pick the download folder.
            request.DownloadRequestType = downloadParameters.RequestType.ToString().ToUpper();
            // The "s" format gives a sortable local timestamp with no time zone.
            request.RequestDate = DateTime.Now.ToString("s");
            var requested = await DownloadRequestsService.SaveDownloadRequestAsync(request);
            // The row message changes only when saving reports success. A false result leaves the
            // old message as it was.
            if (requested)
            {
                model.Message = "Solicitada";
                model.PackageMessage = "Solicitada";
            }
        }
        catch (Exception ex)
        {
            model.Message = "Error al solicitar";
            model.PackageMessage = "Error al solicitar";
            ShowError($"Error al solicitar la descarga ({enviadosORecibidos}).\n\rRFC: {model.Rfc}, Nombre: {model.Name}\n\r{ex.Message}");
        }
    }

    /// <summary>
    /// Builds a fresh client for each call, made of the four service stages: authenticate, request,
    /// check and download. Each one is given its endpoint and action.
    /// </summary>
    private WebServiceSat GetWebServiceSat(DownloadParameters downloadParameters)
    {
        // Objeto para solicitar las descargas a Web Service.
        return new WebServiceSat(
            downloadParameters,
            new Authenticator(
                _authenticationUrl, _authenticationAction),
            new DownloadRequester(
                _requestUrl, _requestActionEmitidos, _requestActionRecibidos),
            new DownloadRequestChecker(
                _requestValidationUrl, _requestValidationAction),
            new RequestDownloader(
                _requestDownloadUrl, _requestDownloadAction));
    }

    /// <summary>
    /// Builds the parameters for one side. Enviados puts the taxpayer RFC in the issuer field and
    /// Recibidos puts it in the receiver field, and the other field is left unset.
    /// </summary>
    private DownloadParameters GetParametersToRequestDownload(
        EnviadosORecibidos enviadosORecibidos,
        DownloadScheduleModel model)
    {
        var downloadParameters = new DownloadParameters
        {
            ApplicantRfc = model.Rfc,
            InitialDate = InitialDate.ToString("s"),
            FinalDate = FinalDate.ToString("s"),
            RequestType = DownloadParameters.DownloadRequestType.CFDI,
            PrivateKeyPassword = model.PrivateKeyPassword,
            PfxPath = model.PfxRoute
        };
        switch (enviadosORecibidos)
        {
            case EnviadosORecibidos.Enviados:
                downloadParameters.IssuerRfc = model.Rfc;
                break;
            case EnviadosORecibidos.Recibidos:
                downloadParameters.ReceiverRfc = model.Rfc;
                break;
        }
        return downloadParameters;
    }

    /// <summary>
    /// Returns false only when the start is after the end. Equal dates pass.
    /// </summary>
    private async Task<bool> AreDatesValid()
    {
        if (InitialDate > FinalDate)
        {
            ShowWarning(
                "La fecha inicial no debe ser más reciente que la fecha final.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Opens each row's .pfx file with its password and stops at the first row that fails any
    /// check, after showing a warning for that row.
    /// </summary>
    private async Task<bool> ValidateAllPfxFiles()
    {
        // Validación de los archivos .pfx
        foreach (var model in ScheduledDownloads)
        {
            // TryOpenPfx gives back the certificate RFC and its expiry as text.
            if (!CertificateHelper.TryOpenPfx(
                model.PfxRoute,
                model.PrivateKeyPassword,
                out var rfc, out var expiration))
            {
                await App.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowWarning(
                        "No se pudo acceder a la información del archivo .pfx" +
                        "\n\rPor favor revise la ruta y la contraseña." +
                        $"\n\rRFC: {model.Rfc}, Nombre: {model.Name}");
                });
                return false;
            }

            // An exact, case-sensitive match between the row RFC and the certificate RFC is
            // required.
            if (model.Rfc != rfc)
            {
                await App.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowWarning("El RFC del archivo .pfx no coincide con el RFC indicado." +
                        $"\n\r" +
                        $"RFC: {model.Rfc}, Nombre: {model.Name}, RFC en el archivo .pfx: {rfc}");
                });
                return false;
            }

            // The expiry text is parsed with the current culture, so its format must match the
            // machine's regional settings.
            if (!DateTime.TryParse(expiration, CultureInfo.CurrentCulture, out var date))
            {
                await App.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowWarning("No se pudo extraer la vigencia del archivo" +
                        " .pfx" +
                        $"\n\rRFC: {model.Rfc}, Nombre: {model.Name}");
                });
                return false;
            }

            // Compared with local time. A certificate that expires later today still passes until
            // that moment.
            if (DateTime.Now > date)
            {
                await App.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowError($"El certificado caducó.\n\r" +
                        $"RFC: {model.Rfc}, Nombre: {model.Name}, " +
                        $"Fecha: {date:s}");
                });
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Command that asks the service for the state of every request and stores the answers, then
    /// reloads the rows either way.
    /// </summary>
    [RelayCommand]
    private async Task ValidateRequests()
    {
        CanExecute = false;
        SelectedSchedule = null;

        // Esperando mientras se validan las solicitudes.
        if (!await ValidateAllRequestsAsync())
        {
            // Se actualizan los valores de las descargas que aparecerán en la vista actual.
            await UpdateScheduleDownloadsAsync();

            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowWarning(
                    "Una o más solicitudes no pudieron validarse." +
                    "\n\r" +
                    "\n\rRecuerde que primero debe solicitar las descargas." +
                    " Compruebe su conexión a Internet o intente más tarde.");
            });
            CanExecute = true;
            return;
        }

        // Se actualizan los valores de las descargas que aparecerán en la vista actual.
        await UpdateScheduleDownloadsAsync();

        await App.Current.Dispatcher.InvokeAsync(async () =>
        {
            ShowInfo("Solicitudes comprobadas.");
        });

        CanExecute = true;
    }
    
    /// <summary>
    /// Runs the check for all rows with up to 50 at a time. It returns true only if no row threw,
    /// whatever the rows returned.
    /// </summary>
    private async Task<bool> ValidateAllRequestsAsync()
    {
        bool validated = false;

        try
        {
            // La información para solicitar una descarga la toma de
            // ScheduledDownloads.
            await Parallel.ForEachAsync(
                ScheduledDownloads,
                new ParallelOptions { MaxDegreeOfParallelism = 50 },
                async (downloadModel, token) =>
                {
                    // The bool returned for each row is ignored, so rows with no request id, which
                    // return false, do not count as failures.
                    await ValidateDownloadRequestAsync(downloadModel, token);
                });

            validated = true;
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError(ex.Message);
            });
            return false;
        }

        return validated;
    }

    /// <summary>
    /// Checks one request with the service and writes a new record that joins the service answer
    /// with the row data already kept.
    /// </summary>
    private async Task<bool> ValidateDownloadRequestAsync(
        DownloadScheduleModel model,
        CancellationToken token)
    {
        // A row that was never requested has nothing to check.
        if (string.IsNullOrEmpty(model.RequestId))
        {
            return false;
        }

        // The period sent here is the view model's current range, not the dates stored with the
        // request.
        var parametros = GetParametersToValidateRequest(model);

        // Se consulta el estatus de la solicitud aceptada por Web Service.
        var webServiceSat = GetWebServiceSat(parametros);
        // The token comes from Parallel.ForEachAsync and is cancelled once another row has failed,
        // so other checks still running can stop early.
        var validation = await webServiceSat.ValidateRequestAsync(model.RequestId, token);

        // Se guarda la información en el registro local.
        return await DownloadRequestsService.SaveDownloadRequestAsync(new DownloadRequest
        {
            RequestId = validation.RequestId,
            DownloadCount = validation.DownloadCount,
            RequestStatus = validation.RequestStatus,
            StatusCode = validation.StatusCode,
            RequestStatusCode = validation.RequestStatusCode,
            Message = validation.RequestStatusCode == 0 ? validation.Message :
                _webServiceSatCodes.BulkDownloadVerificationCodes[
                    validation.RequestStatusCode.ToString()].Message,
            // Web Service regresa una lista con la lista de paquetes que se pueden descargar.
            DownloadPackages = validation.DownloadPackages,
            // De la descarga original, lo guardado en la programación.
            ApplicantRfc = model.ApplicantRfc,
            InitialDate = model.InitialDate,
            FinalDate = model.FinalDate,
            PrivateKeyPassword = model.PrivateKeyPassword,
            PfxPath = model.PfxPath,
            // Mas información que solo está especificada en la descarga pero no en programación.
            DownloadRequestType = model.DownloadRequestType,
            RequestDate = model.RequestDate,
            SentOrReceived = model.SentOrReceived,
            RemainingDownloads = model.RemainingDownloads,
            XmlDownloadFolder = model.XmlDownloadFolder,
            IsDownloaded = model.IsDownloaded,
            WasSent = model.WasSent,

        });
    }

    /// <summary>
    /// Same content as the request parameters but with no issuer or receiver RFC, because it is
    /// used for checking and downloading an existing request by id.
    /// </summary>
    private DownloadParameters GetParametersToValidateRequest(DownloadScheduleModel model)
    {
        return new DownloadParameters
        {
            ApplicantRfc = model.Rfc,
            InitialDate = InitialDate.ToString("s"),
            FinalDate = FinalDate.ToString("s"),
            RequestType =
                DownloadParameters.DownloadRequestType.CFDI,
            PrivateKeyPassword = model.PrivateKeyPassword,
            PfxPath = model.PfxRoute
        };
    }

    /// <summary>
    /// Command that downloads the packages of every finished request one row at a time, after a
    /// license check, and then reloads the rows.
    /// </summary>
    [RelayCommand]
    private async Task DownloadFinished()
    {
        CanExecute = false;
        SelectedSchedule = null;

        if (!await CheckStaticLicense())
        {
            CanExecute = true;
            return;
        }

        // Esperando mientras se descargan los paquetes de las solicitudes.
        var skipped = false;
        var failed = false;
        foreach (var model in ScheduledDownloads)
        {
            // Compared with the display text made in CreateDownloadScheduleModel, so only rows
            // whose state maps to "Terminada" are downloaded.
            if (model.RequestStatus != "Terminada")
            {
                skipped = true;
                continue;
            }

            // A failed download does not lower the remaining count and does not update the stored
            // request.
            if (!await DownloadScheduleAsync(model))
            {
                failed = true;
                continue;
            }
            // Both steps change the row in memory and then save it, so the remaining count and the
            // download flag reach storage before the reload.
            await SetRemainingDownloadsAsync(model);
            await UpdateDownloadRequestAsync(model);
        }

        // Se actualizan los valores de las descargas que aparecerán en la vista actual.
        await UpdateScheduleDownloadsAsync();

        // The skip notice takes priority, and the success notice is shown only when no row was
        // skipped and none failed.
        if (skipped)
        {
            ShowInfo(
                "Una o más solicitudes no se descargaron." +
                "\n\r" +
                "\n\rEl estatus de la solicitud debe ser \"Terminada\"."
            );
            CanExecute = true;
        }
        else
        {
            if (!failed)
                ShowSuccess("Paquete(s) descargado(s) con éxito.");
            CanExecute = true;
        }
    }

    /// <summary>
    /// Copies the row's request fields onto the stored record with the same request id and saves
    /// it. Rows with no stored record are left alone.
    /// </summary>
    private async Task UpdateDownloadRequestAsync(DownloadScheduleModel model)
    {
        try
        {
            // Se actualiza y sobreescribe la información.
            // Buscar la solicitud.
            var request = await DownloadRequestsService.GetDownloadRequestAsync(model.RequestId);

            // Si no está, no se actualiza aquí.
            if (request is null) return;

            request.ApplicantRfc = model.ApplicantRfc;
            request.InitialDate = model.InitialDate;
            request.FinalDate = model.FinalDate;
            request.DownloadCount = model.DownloadCount;
            // Turns the display state back into its numeric key by searching the values. If no
            // value matches, the stored state keeps its old number.
            foreach (var item in _webServiceSatCodes.RequestStates)
            {
                if (item.Value == model.RequestStatus)
                {
                    request.RequestStatus = int.Parse(item.Key);
                    break;
                }
            }
            request.StatusCode = model.StatusCode;
            request.RequestStatusCode = model.RequestStatusCode;
            request.PfxPath = model.PfxPath;
            request.PrivateKeyPassword = model.PrivateKeyPassword;
            request.Message = model.PackageMessage;
            // Copied into a new list so the stored record does not share the row's collection.
            request.DownloadPackages = new List<DownloadPackage>(model.DownloadPackages);
            request.DownloadRequestType = model.DownloadRequestType;
            request.RequestDate = model.RequestDate;
            request.SentOrReceived = model.SentOrReceived;
            request.RemainingDownloads = model.RemainingDownloads;
            request.XmlDownloadFolder = model.XmlDownloadFolder;
            request.IsDownloaded = model.IsDownloaded;
            request.WasSent = model.WasSent;

            await DownloadRequestsService.SaveDownloadRequestAsync(request);
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError(
                    $"Error al actualizar la solicitud de descarga.\n\r" +
                    $"RFC: {model.Rfc}. Id Solicitud: {model.RequestId}.\n\r" +
                    $"\n\r{ex.Message}");
            });
        }
    }

    /// <summary>
    /// Downloads one request's packages into a folder of its own, unzips them, and copies each XML
    /// under its UUID. It returns false, after showing an error, on any exception.
    /// </summary>
    private async Task<bool> DownloadScheduleAsync(DownloadScheduleModel model)
    {
        try
        {
            // The package ids come from the stored request, so validation must have saved them
            // first.
            List<string> packagesFromId = await DownloadRequestsService.GetPackagesId(model.RequestId);
            string downloadsMainFolder = await GetDownloadFolderAsync(model);

            // Se cambia ':' por '.' ya que los ':' no son válidos en nombres de carpetas. Y se 
            // agrega una carpeta con los datos de la descarga.
            string requestFolderPath = Path.Combine(downloadsMainFolder,
                $"{model.InitialDate.Replace(':', '.')} - {model.FinalDate.Replace(':', '.')} - " +
                $"{model.RequestId.ToUpper()}\\");

            // Se agrega una carpeta para los paquetes.
            string packagesDownloadPath = Path.Combine(requestFolderPath, "Paquete(s)\\");

            // Se agrega una carpeta para los XML.
            string xmlFolderPath = Path.Combine(requestFolderPath, "XML\\");

            // Carpeta temporal para extraer los paquetes.
            string xmlTempFolderPath = Path.Combine(requestFolderPath, "XML\\Temp");

            // Set before the empty check, so a request with no packages still gets a folder path
            // but is not marked as downloaded.
            model.XmlDownloadFolder = xmlFolderPath;

            // No packages counts as success, so DownloadFinished still lowers the remaining count
            // for this row.
            if (packagesFromId.Count == 0)
            {
                return true;
            }

            // Any earlier contents of the three folders are deleted, so downloading again starts
            // from empty folders.
            RecreateDirectories(packagesDownloadPath, xmlFolderPath, xmlTempFolderPath);

            // Se solicitan los paquetes y se guardan.
            List<string> packages = [];

            var parametros = GetParametersToValidateRequest(model);
            var webServiceSat = GetWebServiceSat(parametros);

            await DownloadPackagesAsync(
                packagesFromId,
                packagesDownloadPath,
                packages,
                webServiceSat);

            // Packages are unzipped only when the main folder path contains "CFDI". Otherwise the
            // temp folder stays empty and no XML is copied.
            if (downloadsMainFolder.Contains("CFDI"))
            {
                ExtractFiles(xmlTempFolderPath, packages);
            }

            await CopyAndRenameXmlAsync(xmlTempFolderPath, xmlFolderPath);

            // The temp folder is removed after copying, so only the renamed XML and the zip files
            // remain.
            Directory.Delete(xmlTempFolderPath, true);

            // "Sí" is the flag text that DownloadFinished, SendToExcel and the export filters
            // test.
            model.IsDownloaded = "Sí";
            return true;
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError($"Error al descargar los paquetes, por favor " +
                    $"revise su conexión a Internet. RFC: {model.Rfc}. Id Solicitud: {model.RequestId}.\n\r\n\r{ex.Message}");
            });
            return false;
        }
    }

    /// <summary>
    /// Returns whether the license is valid, shows an error when it is not, and warns when seven
    /// days or fewer remain. Any exception counts as not valid.
    /// </summary>
    private async Task<bool> CheckStaticLicense()
    {
        try
        {
            LicenseStatus? status =
                await _licenseGate.GetCurrentStatusAsync();

            if (!status.IsValid)
            {
                ShowError(
                    status.Message
                    ?? "La licencia está caducada o no es válida.");
            }
            else if (status.DaysRemaining <= 7)
            {
                if (status.IsTrial)
                {
                    ShowInfo(
                        $"{status.DaysRemaining} día(s) restante(s) de prueba gratuita.");
                }
                else
                {
                    ShowInfo(
                        $"{status.DaysRemaining} día(s) restante(s) de licencia.");
                }
            }

            // El resto de la app solo necesita saber si puede continuar.
            return status.IsValid;
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError(
                    $"Error al verificar la licencia, por favor revise su conexión a Internet.\n\r" +
                    $"{ex.Message}");
            });
            return false;
        }
    }

    /// <summary>
    /// Lowers the stored remaining-download count by one and never lets it go below zero. For
    /// example "3" becomes "2" and "1" becomes "0".
    /// </summary>
    private async Task SetRemainingDownloadsAsync(DownloadScheduleModel model)
    {
        // Esto elimina una descarga restante del máximo permitido de tres.
        if (!int.TryParse(model.RemainingDownloads, out int downloadsRemaining))
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError("No pudo actualizarse la cantidad de descargas restantes de la " +
                    "solicitud.");
            });
            return;
        }

        downloadsRemaining--;
        // Values that are already "0" or negative become "0" again instead of going further down.
        if (downloadsRemaining <= 0)
        {
            model.RemainingDownloads = "0";
        }
        else
        {
            model.RemainingDownloads = downloadsRemaining.ToString();
        }
    }

    /// <summary>
    /// Copies each XML from the temp folder into the XML folder, named by the upper-case UUID
    /// attribute of its TimbreFiscalDigital element.
    /// </summary>
    private static async Task CopyAndRenameXmlAsync(
        string xmlTempFolderPath,
        string xmlFolderPath)
    {
        foreach (string xml in Directory.GetFiles(xmlTempFolderPath, "*.xml"))
        {
            // The using declaration sits inside the loop body, so each file's stream is closed
            // before the next file is opened.
            using var stream = File.OpenRead(xml);
            XDocument xDocument = await XDocument.LoadAsync(
                        stream, LoadOptions.None, default);
            // Searched by local name only, so the element is found whatever namespace prefix it
            // uses. A file without it stops the whole copy with an error.
            var fileNameElement = 
                (xDocument.Descendants().FirstOrDefault(
                    node => node.Name.LocalName == "TimbreFiscalDigital"))
                ?? throw new InvalidOperationException(
                    $"No pudo leerse el UUID del CFDI descargado por el Web Service. \"{xml}\"");
            var fileNameAttribute = fileNameElement.Attribute("UUID")
                ?? throw new InvalidOperationException(
                    $"No pudo leerse el UUID del CFDI descargado por el Web Service. \"{xml}\"");
            var fileName = fileNameAttribute.Value.ToUpper() + ".xml";
            // Overwrites on purpose, so a CFDI found in more than one package ends up as a single
            // file.
            File.Copy(xml, Path.Combine(xmlFolderPath, fileName), true);
        }
    }

    /// <summary>
    /// Unzips every package into one folder and overwrites files with the same name.
    /// </summary>
    private static void ExtractFiles(string destinationFolder, List<string> packages)
    {
        // Se extraen los archivos de los paquetes a la carpeta
        // XML\\Temp
        foreach (string package in packages)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(
                package, destinationFolder, true);
        }
    }

    /// <summary>
    /// Downloads each package id as base64 text, decodes it and writes it as a zip file, adding
    /// each file path to packages.
    /// </summary>
    private static async Task DownloadPackagesAsync(
        List<string> packagesFromId,
        string packagesDownloadPath,
        List<string> packages,
        WebServiceSat webServiceSat)
    {
        foreach (var packageId in packagesFromId)
        {
            // El cuerpo de los paquetes descargados en base64 de Web Service,
            // puede ser una lista de strings.
            var downloadedPackages =
                await webServiceSat.DownloadBase64StringsAsync(
                    packageId);

            // A single empty string is how an empty answer looks, and it stops the download of all
            // remaining ids.
            if (downloadedPackages.Count == 1 && downloadedPackages[0].Length == 0)
            {
                throw new InvalidOperationException(
                    "No hay paquetes para descargar. Probablemente se superaron las tres " +
                    "descargas permitidas de la solicitud. Puede solicitar una nueva descarga " +
                    "con un fecha distinta (puede ser un segundo).");
            }

            // The part counter restarts for each package id. The first part is ID.zip and later
            // ones are ID_2.zip, ID_3.zip and so on.
            var part = 0;
            foreach (string downloadedPackage in downloadedPackages)
            {
                // Se sobreescribe el paquete si ya existe.
                if (!string.IsNullOrEmpty(downloadedPackage))
                {
                    byte[] packageDecodedAsBytes
                        = Convert.FromBase64String(downloadedPackage);

#pragma warning disable CS8601 // Possible null reference assignment.
                    // Cada cuerpo del paquete se guarda en su propio archivo.
                    string filename = Path.Combine(packagesDownloadPath,
                        packageId.ToUpper() + (++part > 1 ? $"_{part}" : "") + ".zip");
#pragma warning restore CS8601 // Possible null reference assignment.
                    await File.WriteAllBytesAsync(filename,
                        packageDecodedAsBytes);

                    packages.Add(filename);
                }
            }
        }
    }

    /// <summary>
    /// Empties and recreates the three download folders in the order given.
    /// </summary>
    private static void RecreateDirectories(
        string packagesDownloadPath,
        string xmlFolderPath,
        string xmlTempFolderPath)
    {
        RecreateDirectory(packagesDownloadPath);
        RecreateDirectory(xmlFolderPath);
        RecreateDirectory(xmlTempFolderPath);
    }

    /// <summary>
    /// Deletes the folder with all its contents if it exists, then creates it empty.
    /// </summary>
    private static void RecreateDirectory(string folder)
    {
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
        Directory.CreateDirectory(folder);
    }

    /// <summary>
    /// The folder depends on the RFC, the side (Enviados or Recibidos) and the request type, all
    /// taken from the row.
    /// </summary>
    private static async Task<string> GetDownloadFolderAsync(DownloadScheduleModel model)
    {
        return await CfdiFolderPathHelper.GetWebServiceDownloadFolderAsync(
            model.Rfc,
            model.SentOrReceived,
            model.DownloadRequestType
        );
    }

    /// <summary>
    /// Command that deletes the stored request of every row and then reloads, so each schedule
    /// comes back as a single unrequested row.
    /// </summary>
    [RelayCommand]
    private async Task DeleteSchedules()
    {
        try
        {
            // Rows are deleted one after another. An exception stops the loop, and the rows that
            // follow keep their requests.
            foreach (var downloadModel in ScheduledDownloads)
            {
                await DownloadRequestsService.DeleteRequestAsync(downloadModel.RequestId);
            }
            await UpdateScheduleDownloadsAsync();
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError($"Error al eliminar las solicitudes de descarga.\n\r\n\r{ex.Message}");
            });
        }
    }

    /// <summary>
    /// Command that deletes the selected row's request. When no other row is left for that RFC it
    /// reloads, so the schedule shows again as an unrequested row.
    /// </summary>
    [RelayCommand]
    private async Task DeleteSchedule()
    {
        try
        {
            if (SelectedSchedule == null) return;
            string rfc = SelectedSchedule.Rfc;
            // The row is removed from the list only if the delete reports success.
            bool deleted = await DownloadRequestsService.DeleteRequestAsync(SelectedSchedule.RequestId);
            if (deleted)
            {
                ScheduledDownloads.Remove(SelectedSchedule);
            }
            // The RFC was saved earlier because SelectedSchedule may no longer be in the list at
            // this point.
            if (!ScheduledDownloads.Any(x => x.Rfc == rfc))
            {
                await UpdateScheduleDownloadsAsync();
            }
        }
        catch (Exception ex)
        {
            await App.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError($"Error al eliminar la solicitud de descarga.\n\r\n\r{ex.Message}");
            });
        }
    }

    /// <summary>
    /// Command that raises the return event, and the handler set in the constructor then navigates
    /// back.
    /// </summary>
    [RelayCommand]
    private void ReturnToCfdiDownloader()
    {
        ReturnToCfdiDownloaderView?.Invoke(this, true);
    }

    /// <summary>
    /// Command that appends the downloaded CFDI of the chosen rows to their Excel workbooks, marks
    /// those rows as sent and reloads.
    /// </summary>
    [RelayCommand]
    private async Task SendToExcel()
    {
        CanExecute = false;

        if (!await CheckStaticLicense())
        {
            CanExecute = true;
            return;
        }

        if (string.IsNullOrEmpty(SendingOption))
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError("Por favor seleccione una opción.");
            });
            
            CanExecute = true;
            return;
        }

        // This notice only informs the user. The rows that are not downloaded are filtered out
        // later in the loop.
        if (ScheduledDownloads.Any(x => x.IsDownloaded != "Sí"))
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowInfo(
                    "Las solicitudes terminadas no descargadas serán omitidas.");
            });
        }

        List<DownloadScheduleModel> downloadSchedules;
        // "Aún no enviados" picks rows not yet flagged as sent, "Seleccionado" picks the current
        // row, and any other option picks all rows.
        if (SendingOption == "Aún no enviados")
        {
            downloadSchedules = [
                .. ScheduledDownloads.Where(x => x.WasSent != "Sí")
            ];
        }
        else if (SendingOption == "Seleccionado")
        {
            // With "Seleccionado" and nothing selected, the command ends quietly and shows no
            // message.
            if (SelectedSchedule == null)
            {
                CanExecute = true;
                return;
            }
            downloadSchedules = [SelectedSchedule];
        }
        else
        {
            downloadSchedules = [.. ScheduledDownloads];
        }

        SelectedSchedule = null;

        foreach (DownloadScheduleModel model in downloadSchedules)
        {
            // Skips rows that have neither a folder nor any download flag, which is the state of
            // rows never downloaded.
            if (string.IsNullOrWhiteSpace(model.XmlDownloadFolder) &&
                string.Equals("", model.IsDownloaded, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // Rows not flagged as downloaded are still exported when their folder already holds
            // XML files.
            if (model.IsDownloaded != "Sí" &&
                (!Directory.Exists(model.XmlDownloadFolder) || !Directory.GetFiles(model.XmlDownloadFolder, "*.xml").Any()))
            {
                // XML aún no descargados del Web Service.
                continue;
            }
            // Each row has its own try block, so a failing row is reported and the next row is
            // still processed.
            try
            {
                // CFDI.
                var cfdis = await ReadXmlAsync(model.XmlDownloadFolder);

                // The CFDI status is looked up before the report is built, so the exported data
                // includes it.
                await CheckStatusAsync(cfdis);

                // Se ejecutan los reportes.
                await Task.Run(() =>
                {
                    ExportExcelReport(cfdis, model);
                });

                // La descarga fue enviada a excel.
                model.WasSent = "Sí";

                // Se actualiza el registro de la descarga.
                await UpdateDownloadRequestAsync(model);
            }
            catch (Exception ex)
            {
                await App.Current.Dispatcher.InvokeAsync(async () =>
                {
                    ShowError($"Error al enviar reporte de CFDI.\n\r\n\r{ex.Message}");
                });
            }
        }
        // Se actualizan los valores de las descargas.
        await UpdateScheduleDownloadsAsync();

        // Shown after the loop whatever happened to each row, even when some rows reported errors.
        ShowSuccess("Reporte(s) enviado(s) a excel con éxito.");
        CanExecute = true;
    }
    /// <summary>
    /// Turns the CFDI into report rows, sorts them by side, and appends them to the workbook and
    /// sheet set for that side.
    /// </summary>
    private void ExportExcelReport(
        List<Cfdi> cfdis, DownloadScheduleModel model)
    {
        // NegativeEgress is switched off for the report built here.
        var cfdiReport = new CfdiExcelReport { NegativeEgress = false };

        List<CfdiModel> cfdiModels = [];
        foreach (var cfdi in cfdis)
        {
            CfdiModel cfdiModel = CfdiModelHelpers.ConvertCfdiToCfdiModel(cfdi);
            cfdiModels.Add(cfdiModel);
        }

        // Dependiendo de si el contribuyente es emisor o receptor realizará diferentes tipos 
        // de papelería con diferentes tipos de nombres y ordenamientos.
        List<CfdiModel> cfdiModelsOrdered = [];
        string fileName = string.Empty;
        string workSheetName = string.Empty;
        // Issued CFDI are sorted by series, then by folio, then by date. SemiNumericComparer is
        // used for the folio so that mixed text and numbers sort in order.
        if (model.SentOrReceived == "Enviados")
        {
            cfdiModelsOrdered = [.. cfdiModels
                .OrderBy(c => c.Serie)
                .ThenBy(c => c.Folio, new SemiNumericComparer())
                .ThenBy(c => c.Fecha)];

            fileName = model.IssuedExcelWorkbookRoute;
            workSheetName = model.IssuedSheet;
        }
        // Received CFDI are sorted by issuer RFC first, then the same way as issued ones.
        if (model.SentOrReceived == "Recibidos")
        {
            cfdiModelsOrdered = [.. cfdiModels
                .OrderBy(c => c.RFCEmisor)
                .ThenBy(c => c.Serie)
                .ThenBy(c => c.Folio, new SemiNumericComparer())
                .ThenBy(c => c.Fecha)];

            fileName = model.ReceivedExcelWorkbookRoute;
            workSheetName = model.ReceivedSheet;
        }

        // The same list is refilled in sorted order before it becomes the table.
        cfdiModels.Clear();
        cfdiModels.AddRange(cfdiModelsOrdered);

        // El DataTable almacenará la información de los CFDI.
        DataTable cfdiModelsDataTable = cfdiModels.ToDataTable();

        // Se envia a Excel en un objeto aparte.
        SaveToExcelFile(
            cfdiModelsDataTable,
            fileName,
            workSheetName,
            model);

    }

    /// <summary>
    /// Opens the existing workbook, finds the first empty row from row 2 in the UUID column, loads
    /// the table there without headers and adds the formulas.
    /// </summary>
    private void SaveToExcelFile(
        DataTable table,
        string fileName,
        string workSheetName,
        DownloadScheduleModel model)
    {
        using var package = new ExcelPackage(new FileInfo(fileName));
        // The sheet is looked up by name, so the workbook must already contain a sheet with this
        // name.
        using var workSheet = package.Workbook.Worksheets[workSheetName];
        // Starting at row 2 leaves row 1 for headers.
        int row = 2;

        // Primero se busca la celda vacía que está al final del reporte
        row = GetTheLastRow(workSheet, row);

        // Con la celda libre se empieza a ubicar los contenidos.
        workSheet.Cells[row, _uuidColumn].LoadFromDataTable(table, false);

        // Se agregan las fórmulas a las filas nuevas.
        AddFormulas(model, workSheet, row);

        package.Save();
    }

    /// <summary>
    /// Goes through each new row until the UUID cell is empty, adds the standard formulas, and then
    /// clears or changes cells according to the row rules.
    /// </summary>
    private void AddFormulas(
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        while (!string.IsNullOrEmpty((string)workSheet.Cells[row, _uuidColumn].Value))
        {
            AddStandardFormulas(workSheet, row);

            // Payment rows only get their payment date cleared, and none of the rules below are
            // applied to them.
            if (IsTypePayment(workSheet, row))
            {
                workSheet.Cells[row, _paymentDateColumn].Value = string.Empty;
                row++;
                continue;
            }

            // Any of these four rules that holds replaces the payment-date formula with an empty
            // value.
            DeletePaymentDateIfTrue(
                IsPersonalDeduction, model, workSheet, row);
            DeletePaymentDateIfTrue(
                IsWithoutTaxEffects, model, workSheet, row);
            DeletePaymentDateIfTrue(
                IsPaidWithCash, model, workSheet, row);
            DeletePaymentDateIfTrue(
                IsGasolinePaidWithCash, model, workSheet, row);

            // When the royalty rule holds and the VAT-exempt cell reads as 0 or is empty, the
            // subtotal is copied into it.
            if (IsExemptIncomeFromRoyalties(
                    model, workSheet, row) &&
                workSheet.Cells[row, _vatExemptColumn].GetValue<int>() == 0)
            {
                workSheet.Cells[row, _vatExemptColumn].Value =
                    workSheet.Cells[row, _subtotalColumn].Value;
            }

            // For the two fixed receiver RFCs with a year filled in, the payment date becomes a
            // date built from the text "1/" joined with column BY and column BZ of the same row.
            if (IsGeneralPublic(model, workSheet, row) &&
                !string.IsNullOrWhiteSpace((string)workSheet.Cells[row, _globalInformationYearColumn].Value))
            {
                workSheet.Cells[row, _paymentDateColumn].Formula =
                    @$"=DATEVALUE(""1/"" & BY{row} & ""/"" & BZ{row})";
            }

            row++;
        }
    }

    /// <summary>
    /// Moves down from the given row until the UUID cell is empty and returns that row, which is
    /// where new data starts.
    /// </summary>
    private int GetTheLastRow(ExcelWorksheet workSheet, int row)
    {
        while (!string.IsNullOrEmpty((string)workSheet.Cells[row, _uuidColumn].Value))
        {
            row++;
        }

        return row;
    }

    /// <summary>
    /// Compares the invoice-type cell exactly with "Pago".
    /// </summary>
    private bool IsTypePayment(ExcelWorksheet workSheet, int row)
    {
        return (string)workSheet.Cells[row, _invoiceTypeColumn].Value == "Pago";
    }

    /// <summary>
    /// True when the receiver RFC is one of the two fixed RFC values and the issuer RFC equals the
    /// row RFC.
    /// </summary>
    private bool IsGeneralPublic(
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        string? receiverRfc = (string?)workSheet.Cells[row, _receiverRfcColumn].Value;
        return
            (receiverRfc == "XAXX010101000" || receiverRfc == "XEXX010101000") &&
            (string)workSheet.Cells[row, _emitterRfcColumn].Value == model.Rfc;
    }

    /// <summary>
    /// True when the taxpayer is the receiver and the invoice-use code begins with "D".
    /// </summary>
    private bool IsPersonalDeduction(
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        return
            (string)workSheet.Cells[row, _receiverRfcColumn].Value == model.Rfc &&
            ((string)workSheet.Cells[row, _invoiceUseColumn].Value)[..1] == "D";
    }

    /// <summary>
    /// True when the taxpayer is the receiver and the invoice-use code begins with "S01".
    /// </summary>
    private bool IsWithoutTaxEffects(
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        return
            (string)workSheet.Cells[row, _receiverRfcColumn].Value == model.Rfc &&
            ((string)workSheet.Cells[row, _invoiceUseColumn].Value)[..3] == "S01";
    }

    /// <summary>
    /// True when the taxpayer is the receiver, the payment method begins with "01" and the concepts
    /// contain the gasoline key.
    /// </summary>
    private bool IsGasolinePaidWithCash(
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        return
            workSheet.Cells[row, _paymentWayColumn].Value != null &&
            ((string)workSheet.Cells[row, _receiverRfcColumn].Value == model.Rfc &&
            ((string)workSheet.Cells[row, _paymentWayColumn].Value)[..2] == "01" &&
            ((string)workSheet.Cells[row, _conceptsColumn].Value).Contains(_gasolineServiceKey));
    }

    /// <summary>
    /// True when the taxpayer is the issuer, the concepts contain the royalties key and a payment
    /// method is present.
    /// </summary>
    private bool IsExemptIncomeFromRoyalties(
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        return
            workSheet.Cells[row, _paymentWayColumn].Value != null &&
            (string)workSheet.Cells[row, _emitterRfcColumn].Value == model.Rfc &&
            ((string)workSheet.Cells[row, _conceptsColumn].Value).Contains(_royaltiesKey);
    }

    /// <summary>
    /// True when the taxpayer is the receiver, the payment method begins with "01" and the total is
    /// above 2000. A total of exactly 2000 does not match, but 2000.01 does.
    /// </summary>
    private bool IsPaidWithCash(
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        return
            workSheet.Cells[row, _paymentWayColumn].Value != null &&
            (workSheet.Cells[row, _paymentWayColumn].Value != null &&
            (string)workSheet.Cells[row, _receiverRfcColumn].Value == model.Rfc &&
            ((string)workSheet.Cells[row, _paymentWayColumn].Value)[..2] == "01" &&
            (workSheet.Cells[row, _totalColumn].GetValue<decimal>() > 2000));
    }

    /// <summary>
    /// Runs one rule and clears the payment date when it holds. Several rules clearing the same
    /// cell give the same result as one.
    /// </summary>
    private void DeletePaymentDateIfTrue(
        Func<DownloadScheduleModel, ExcelWorksheet, int, bool> conditionIsTrue,
        DownloadScheduleModel model, ExcelWorksheet workSheet, int row)
    {
        if (conditionIsTrue(model, workSheet, row))
        {
            workSheet.Cells[row, _paymentDateColumn].Value = string.Empty;
        }
    }

    /// <summary>
    /// Both date columns start as the date taken from the first 10 characters of column O.
    /// </summary>
    private void AddStandardFormulas(ExcelWorksheet workSheet, int row)
    {
        workSheet.Cells[row, _shortDateColumn].Formula =
            $"=DATEVALUE(LEFT(O{row}, 10))";
        workSheet.Cells[row, _paymentDateColumn].Formula =
            $"=DATEVALUE(LEFT(O{row}, 10))";
        // x3_7.1 Acreditación-Acreditado.
        workSheet.Cells[row, _checkColumn].Formula =
            $"=ROUND(SUM(W{row}:AU{row}) + SUM(AW{row}:BB{row}) - SUM(BC{row}:BE{row}), 2)";
    }

    /// <summary>
    /// Looks up the status of every CFDI in the list. The token is never cancelled here.
    /// </summary>
    private static async Task CheckStatusAsync(List<Cfdi> cfdis)
    {
        // Consultar estatus.
        using var tokenSource = new CancellationTokenSource();
        await ConsultorEstatus.CheckCollectionStatusAsync(
            cfdis, tokenSource.Token);
    }

    /// <summary>
    /// Reads only the XML files directly inside the folder, not those in subfolders, and converts
    /// concepts to upper case.
    /// </summary>
    private static async Task<List<Cfdi>> ReadXmlAsync(string xmlDownloadFolder)
    {
        var reader = new StandardCfdiReader(6)
        {
            SearchXmlInSubFolders = false,
            ConvertConceptsToUpperCase = true,
        };
        // RoundDecimals(6) redondea los números leídos en los XML.
        using var tokenSource = new CancellationTokenSource();
        return await reader.RoundDecimals(
            6).ReadFromFolderAsync(
                xmlDownloadFolder, tokenSource.Token
            );
    }

    /// <summary>
    /// Midnight of the 1st of the current month, moved back one month, gives the 1st of the
    /// previous month.
    /// </summary>
    private static DateTime GetFirstDayOfLastMonth()
    {
        var date = DateTime.Now;
        return new DateTime(
            date.Year, date.Month, 1, 0, 0, 0).AddMonths(-1);
    }
    /// <summary>
    /// Day 1 of the current month at 23:59:59, minus one day, lands on the last day of the previous
    /// month, whatever its length.
    /// </summary>
    private static DateTime GetLastDayOfLastMonth()
    {
        var date = DateTime.Now;
        return new DateTime(
            date.Year, date.Month, 1, 23, 59, 59).AddDays(-1);
    }

    /// <summary>
    /// Command that deletes every stored schedule and reloads. It does not delete the stored
    /// requests.
    /// </summary>
    [RelayCommand]
    private async Task DeleteAgendaAsync()
    {
        try
        {
            await ScheduledDownloadsService.DeleteAllScheduledDownloadsAsync();
            ShowInfo("Se eliminó la agenda");
            await LoadScheduledDownloadsAsync();
        }
        catch (Exception ex)
        {
            ShowError($"Error. No se guardó la agenda:\n\r{ex.Message}");
        }
    }

    /// <summary>
    /// Opens the selected row's report with the program the system links to the file, using the
    /// issued workbook if it exists and otherwise the received one.
    /// </summary>
    [RelayCommand]
    private async Task OpenReportAsync()
    {
        if (SelectedSchedule is null) return;

        if (!File.Exists(SelectedSchedule.IssuedExcelWorkbookRoute) &&
            !File.Exists(SelectedSchedule.ReceivedExcelWorkbookRoute))
        {
            ShowWarning("El reporte no se encuentra en la ruta guardada.");
            return;
        }

        string reportRoute = File.Exists(SelectedSchedule.IssuedExcelWorkbookRoute)
            ? SelectedSchedule.IssuedExcelWorkbookRoute
            : SelectedSchedule.ReceivedExcelWorkbookRoute;

        try
        {
            using var _ = Process.Start(new ProcessStartInfo
            {
                FileName = reportRoute,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            ShowError(ex.Message!);
        }
    }
    
    /// <summary>
    /// Opens the selected row's XML folder through the shell after checking that a path is set and
    /// that the folder exists.
    /// </summary>
    [RelayCommand]
    private async Task OpenDownloadFolderAsync()
    {
        if (SelectedSchedule is null) return;

        if (string.IsNullOrWhiteSpace(SelectedSchedule.XmlDownloadFolder))
        {
            ShowWarning("Aún no se han descargado los XML.");
            return;
        }
        if (!Directory.Exists(SelectedSchedule.XmlDownloadFolder))
        {
            ShowWarning("El folder de descarga no se encuentra en la ruta guardada.");
            return;
        }

        try
        {
            using var _ = Process.Start(new ProcessStartInfo
            {
                FileName = SelectedSchedule.XmlDownloadFolder,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            ShowError(ex.Message!);
        }
    }

    /// <summary>
    /// Loads the rows, enables commands, disables deleting until a row is chosen, and sets the
    /// first sending option, "Aún no enviados", as the default.
    /// </summary>
    public async override Task OnLoadAsync()
    {
        await LoadScheduledDownloadsAsync();

        CanExecute = true;
        CanDelete = false;
        SendingOption = CopySettings[0];
    }

    /// <summary>
    /// Nothing is released or saved when the view unloads.
    /// </summary>
    public override Task OnUnloadAsync()
    {
        return Task.CompletedTask;
    }
}
