/*
 * Drives a WPF screen that signs into a web portal through a shared PlaywrightService browser
 * session and downloads CFDI XML files for a date range. Loading resets the bound state, fills the
 * user list, selects the current month, reads saved options and fetches a captcha image. Login
 * sends the RFC, password and captcha text, then matches the authenticated RFC back to a user in
 * the list. Downloading checks the license and RFC authorization, confirms the session is live,
 * and runs a strategy per invoice direction that splits large periods into single days. Counts are
 * summed into a DownloadStats value and shown in a results dialog.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.Browser;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;
using DraleFen.JLectorCfdi.UI.WPF.Services;
using DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;
using DraleFen.JDescarga.Application.Services;

using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

internal partial class PlaywrightCfdiDownloaderViewModel : ViewModelBase
{
    #region Resource locator
    private readonly IDialogService _dialogService = new DialogService();
    /// <summary>
    /// GetRequiredService runs when the view model is constructed, so the application host must
    /// already be built and must register ILicenseGateService, or construction throws.
    /// </summary>
    private readonly ILicenseGateService _licenseGate =
        DraleFen.LectorCfdi.UI.WPF.App.AppHost.Services.GetRequiredService<ILicenseGateService>();
    #endregion
    /// <summary>
    /// A single browser service is shared by every command. Its IsInitialized and IsLogged flags
    /// decide whether the captcha, login and download steps reinitialize or continue, and its
    /// ErrorMessage carries failure text from one call to the next.
    /// </summary>
    private readonly PlaywrightService _playwrightService = new();

    /// <summary>
    /// Each [ObservableProperty] field generates a public property with change notification, such
    /// as Rfc from _rfc; the code below reads and writes those generated names.
    /// </summary>
    [ObservableProperty]
    private string _rfc;

    [ObservableProperty]
    private string _password;

    [ObservableProperty]
    private string _captchaText;

    [ObservableProperty]
    private BitmapImage _captchaImage;

    /// <summary>
    /// CanLogin, IsLoggedIn, CanLogout and CanDownload are set together by the login, logout,
    /// captcha and reset paths so the view can enable or disable its controls.
    /// </summary>
    [ObservableProperty]
    private bool _canLogin;

    [ObservableProperty]
    private bool _isLoggedIn;

    [ObservableProperty]
    private bool _canLogout;

    [ObservableProperty]
    private bool _canDownload;

    /// <summary>
    /// Both options are passed to every page download and persisted by SaveConfigurationAsync.
    /// </summary>
    [ObservableProperty]
    private bool _downloadXmlAlreadyDownloaded;

    [ObservableProperty]
    private bool _downloadCanceledXml;

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private ObservableCollection<JDownloadUser> _jUsers = [];

    [ObservableProperty]
    private JDownloadUser _jUserSelected;

    [ObservableProperty]
    private bool _downloadSent;

    [ObservableProperty]
    private bool _downloadReceived;

    /// <summary>
    /// In DownloadAsync, DownloadAll wins over DownloadSent, which wins over DownloadReceived; if
    /// none is set, nothing is downloaded but the results dialog still opens with zero counts.
    /// </summary>
    [ObservableProperty]
    private bool _downloadAll;

    [ObservableProperty]
    private DateTime _initialDate;

    [ObservableProperty]
    private DateTime _finalDate;

    /// <summary>
    /// AutocompleteAndFocusAsync sets this to false and then true, so a change notification is
    /// raised even when it was already true.
    /// </summary>
    [ObservableProperty]
    private bool _isCaptchaFocused;

    [ObservableProperty]
    private string _loggedInUserName;

    [ObservableProperty]
    private double _currentGlobalProgress;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Read whenever the browser is initialized, so a change only takes effect on the next
    /// initialization.
    /// </summary>
    [ObservableProperty]
    private bool _headlessBrowser;

    [RelayCommand]
    private async Task LoadedAsync()
    {
        // Credentials and flags from an earlier visit are cleared before the waiting dialog
        // appears.
        ResetState();
        MessageViewModel vm = new()
        {
            Title = "Obteniendo el captcha",
            Message = "Por favor espere...",
            ButtonCaption = "OK",
        };
        // The dialog stays open until the captcha step finishes; GetCaptcha catches its own
        // errors, so Close is reached unless loading users or settings throws.
        _dialogService.ShowDialog(vm);

        await LoadJUsersAsync();
        SetCurrentMonth();
        // Login stays disabled until GetCaptcha has downloaded a captcha image.
        CanLogin = false;
        DownloadAll = true;

        // The default is set before settings are read, so a saved HeadlessBrowser value overrides
        // it.
        HeadlessBrowser = true;

        // Settings must load before GetCaptcha because it initializes the browser using
        // HeadlessBrowser.
        await RetrieveSettingsAsync();
        await GetCaptcha();
        _dialogService.Close();
    }

    [RelayCommand]
    private async Task UnloadedAsync()
    {
        // Cerrar el browser de forma segura
        try
        {
            // Besides running on unload, this method is reused by
            // InitializePlaywrightServiceIfNeeded to close a logged-in browser before starting a
            // new one.
            await _playwrightService.ShutdownAsync();
        }
        catch (Exception ex)
        {
            ShowError($"Error al finalizar el navegador: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task OpenBrowserAsync()
    {
        try
        {
            // The browser opens with the current HeadlessBrowser setting; if a user is selected,
            // the portal form is then filled with that user's RFC and password.
            await _playwrightService.InitializeAsync(HeadlessBrowser);

            if (JUserSelected == null) return;

            await _playwrightService.AutocompleteAsync(JUserSelected.RFC, JUserSelected.Password);
        }
        catch (Exception ex)
        {
            ShowError($"Error al inicializar el navegador: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task AutocompleteUserInfoAsync()
    {
        // Only the bound RFC and password fields are filled here; nothing is sent to the browser.
        if (JUserSelected == null)
        {
            ShowInfo("Por favor, primero seleccione un usuario de la lista, y después de click al botón de Autocompletar.");
            return;
        }

        try
        {
            // Actualizar las propiedades de RFC y Password con los valores del usuario seleccionado
            Rfc = JUserSelected.RFC;
            Password = JUserSelected.Password;
        }
        catch (Exception ex)
        {
            ShowError($"Error: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        IsLoggedIn = _playwrightService.IsLogged;

        // If the browser has not been initialized, the command returns after refreshing IsLoggedIn
        // and leaves the other flags unchanged.
        if (!_playwrightService.IsInitialized) return;

        try
        {
            // An exception from TryLogin is shown, and execution then reaches the IsLogged check,
            // so a throw is handled like a failed login.
            await _playwrightService.TryLogin(Rfc, Password, CaptchaText);
        }
        catch (Exception ex)
        {
            ShowError($"Error al intentar iniciar sesión: {ex.Message}");
        }

        // On failure a new captcha is fetched and login is enabled again; the generic message
        // comes first, then the service's own ErrorMessage if it has one.
        if (!_playwrightService.IsLogged)
        {
            CanLogout = false;
            CanLogin = true;

            await GetCaptcha();

            ShowError("No se pudo iniciar sesión. Verifica tus credenciales e intenta de nuevo.");
            
            // Mostrar el mensaje de error si está disponible
            if (!string.IsNullOrWhiteSpace(_playwrightService.ErrorMessage))
            {
                ShowError(_playwrightService.ErrorMessage);
            }
            return;
        }

        // Obtener el RFC autenticado de la página y buscar el nombre en la lista
        string rfcFromPage = await _playwrightService.GetAuthenticatedRfcAsync();
        
        // The RFC read from the page is matched without regard to case. A match shows "Name (RFC)"
        // and moves the selection to that user; no match shows only the RFC; an empty result falls
        // back to the RFC typed in the field.
        if (!string.IsNullOrEmpty(rfcFromPage))
        {
            // Buscar el usuario en la lista por RFC
            var user = JUsers.FirstOrDefault(u => 
                u.RFC.Equals(rfcFromPage, StringComparison.OrdinalIgnoreCase));
            
            if (user != null)
            {
                LoggedInUserName = $"{user.Name} ({rfcFromPage})";
                JUserSelected = user;
            }
            else
            {
                // Si no se encuentra en la lista, mostrar solo el RFC
                LoggedInUserName = rfcFromPage;
            }
        }
        else
        {
            // Fallback: usar el RFC del campo de texto
            LoggedInUserName = Rfc;
        }

        // These flags are set only after a confirmed login, so the view switches from Login to
        // Logout.
        CanLogout = true;
        CanLogin = false;
        IsLoggedIn = _playwrightService.IsLogged;
        
        ShowInfo("✓ Sesión iniciada correctamente. La sesión se mantendrá activa automáticamente durante la descarga.");
    }

    [RelayCommand]
    private async Task LogoutAsync()
    {
        try
        {
            // The portal logout runs only when the service reports a session, but the local state
            // is reset in either case.
            if (_playwrightService.IsLogged)
            {
                await _playwrightService.LogoutAsync();
            }

            IsLoggedIn = false;
            CanLogin = true;
            CanLogout = false;
            LoggedInUserName = string.Empty;

            // Limpiamos la contraseña y el campo del captcha
            Password = string.Empty;
            // With the password and captcha cleared, GetCaptcha fetches a new image and restarts
            // the browser if the service still reports a session.
            CaptchaText = string.Empty;

            // Descargamos el nuevo captcha inmediatamente después de salir
            await GetCaptcha();

            ShowInfo("Sesión cerrada correctamente.");
        }
        catch (Exception ex)
        {
            // After a logout error the local flags are still forced to the logged-out state, so
            // the user can sign in again.
            ShowError($"Error al cerrar sesión: {ex.Message}");
            
            // En caso de error al salir, forzamos al estado local a deslogueado
            IsLoggedIn = false;
            CanLogin = true;
            CanLogout = false;
        }
    }

    [RelayCommand]
    private async Task DownloadAsync()
    {
        // The two license checks return before the try block, so their early returns skip the
        // finally block that sets CanDownload to false.
        CanDownload = true;
        Progress = 0;
        CurrentGlobalProgress = 0;
        StatusMessage = string.Empty;

        // CheckStaticLicense shows its own messages, so an invalid license produces two errors.
        // The authorization check below uses the typed Rfc, not the selected user.
        bool isLicenseOk = await CheckStaticLicense();
        if (!isLicenseOk)
        {
            ShowError("La licencia está caducada o no es válida. Por favor, actualice su licencia para continuar utilizando esta función.");
            CanDownload = true;
            return;
        }

        if (!await _licenseGate.IsRfcAuthorizedAsync(Rfc))
        {
            ShowError($"Su licencia no autoriza a operar con el RFC {Rfc}.");
            CanDownload = true;
            return;
        }

        // A FinalDate at 00:00 becomes 23:59:59 on the same day. Any hour other than 23 gets the
        // same offset added.
        if (FinalDate.Hour != 23)
        {
            FinalDate = FinalDate.AddHours(23).AddMinutes(59).AddSeconds(59);
        }

        try
        {
            StatusMessage = "Verificando sesión...";
            // The session is checked in the live browser here; the IsLoggedIn flag kept from login
            // time is not trusted.
            IsLoggedIn = await _playwrightService.CheckIfIsLoggedInAsync();

            if (!IsLoggedIn)
            {
                StatusMessage = "Sesión no activa. Por favor, inicie sesión.";
                ShowInfo("Por favor, primero inicie sesión.");
                return;
            }

            DownloadStats finalStats = new();

            StatusMessage = "Preparando descarga...";
            // Each direction starts from the download page, so DownloadAll goes back to that page
            // between the sent and received runs.
            await _playwrightService.NavigateToCfdiDownloadPageAsync();
            if (DownloadAll)
            {
                // 1. Enviadas
                StatusMessage = "Descargando facturas enviadas...";
                await _playwrightService.NavigateToCfdiSentPageAsync();
                var statsSent = await SmartDownloadStrategyAsync(InitialDate, FinalDate, "enviadas");
                // Add sums the four counts and keeps the last non-empty folder path;
                // NumberOfXmlInFolder is added separately because Add does not touch it.
                finalStats.Add(statsSent.TotalCfdi, statsSent.TotalCancelled, statsSent.TotalDownloaded, statsSent.TotalFailed, statsSent.FolderPath);
                finalStats.NumberOfXmlInFolder += statsSent.NumberOfXmlInFolder;

                StatusMessage = "Preparando descarga de facturas recibidas...";
                await _playwrightService.NavigateToCfdiDownloadPageAsync();

                // 2. Recibidas
                await _playwrightService.NavigateToCfdiReceivedPageAsync();
                var statsReceived = await SmartDownloadStrategyAsync(InitialDate, FinalDate, "recibidas");
                finalStats.Add(statsReceived.TotalCfdi, statsReceived.TotalCancelled, statsReceived.TotalDownloaded, statsReceived.TotalFailed, statsReceived.FolderPath);
                finalStats.NumberOfXmlInFolder += statsReceived.NumberOfXmlInFolder;
            }
            else if (DownloadSent)
            {
                StatusMessage = "Descargando facturas enviadas...";
                await _playwrightService.NavigateToCfdiSentPageAsync();
                var stats = await SmartDownloadStrategyAsync(InitialDate, FinalDate, "enviadas");
                finalStats.Add(stats.TotalCfdi, stats.TotalCancelled, stats.TotalDownloaded, stats.TotalFailed, stats.FolderPath);
                finalStats.NumberOfXmlInFolder += stats.NumberOfXmlInFolder;
            }
            else if (DownloadReceived)
            {
                StatusMessage = "Descargando facturas recibidas...";
                await _playwrightService.NavigateToCfdiReceivedPageAsync();
                var stats = await SmartDownloadStrategyAsync(InitialDate, FinalDate, "recibidas");
                finalStats.Add(stats.TotalCfdi, stats.TotalCancelled, stats.TotalDownloaded, stats.TotalFailed, stats.FolderPath);
                finalStats.NumberOfXmlInFolder += stats.NumberOfXmlInFolder;
            }

            StatusMessage = "Descarga completada. Mostrando resultados...";
            await ShowResultsAsync(finalStats);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
            // The error box is shown through the WPF dispatcher.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                System.Windows.MessageBox.Show(
                    $"Ocurrió un error: {ex.Message}",
                    "Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            });
        }
        finally
        {
            // Clearing the service's ErrorMessage stops a daily-limit message from carrying over
            // to the next run; ShowResultsAsync has already read it by this point.
            CanDownload = false;
            Progress = 0;
            StatusMessage = string.Empty;
            _playwrightService.ErrorMessage = string.Empty;
        }
    }

    /// <summary>
    /// Returns status.IsValid. A valid license with 7 or fewer days left shows a notice, for
    /// example "3 día(s) restante(s) de prueba gratuita." for a 3-day trial. Any exception shows a
    /// connection error and returns false.
    /// </summary>
    private async Task<bool> CheckStaticLicense()
    {
        try
        {
            var status = await _licenseGate.GetCurrentStatusAsync();

            if (!status.IsValid)
            {
                ShowError(status.Message
                    ?? "La licencia está caducada o no es válida.");
            }
            else if (status.DaysRemaining <= 7)
            {
                ShowInfo(status.IsTrial
                    ? $"{status.DaysRemaining} día(s) restante(s) de prueba gratuita."
                    : $"{status.DaysRemaining} día(s) restante(s) de licencia.");
            }

            return status.IsValid;
        }
        catch (Exception ex)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowError($"Error al verificar la licencia, por favor revise su conexión a Internet.\n\r{ex.Message}");
            });
            return false;
        }
    }

    /// <summary>
    /// This is a mutable struct, so it is copied on assignment; Add only affects the variable it is
    /// called on, such as stats or finalStats.
    /// </summary>
    private struct DownloadStats
    {
        public int TotalCfdi;
        public int TotalCancelled;
        public int TotalDownloaded;
        public int TotalFailed;
        public int NumberOfXmlInFolder;
        public string FolderPath;
        public void Add(int total, int cancelled, int downloaded, int failed, string path)
        {
            TotalCfdi += total;
            TotalCancelled += cancelled;
            TotalDownloaded += downloaded;
            TotalFailed += failed;
            // An empty path does not overwrite an earlier one: calling Add with "X" and then with
            // "" leaves FolderPath as "X".
            if (!string.IsNullOrEmpty(path)) FolderPath = path;
        }
    }

    /// <summary>
    /// Estrategia inteligente de descarga:
    /// 1. Establece el periodo y cuenta los registros.
    /// 2. Si hay menos de 500 registros, descarga en la página actual.
    /// 3. Si hay 500 o más, divide el periodo en días individuales y descarga cada día por separado.
    /// Retorna: totalCfdi, totalCancelled, totalDownloaded, totalFailed, folderPath
    /// </summary>
    private async Task<DownloadStats> SmartDownloadStrategyAsync(
        DateTime start,
        DateTime end,
        string downloadType = "facturas")
    {
        DownloadStats stats = new();

        StatusMessage = $"Consultando cantidad de {downloadType} a descargar...";
        // The whole period is set and counted first; the count is compared with
        // PlaywrightService.RecordsLimitCount to choose between one download and a day-by-day
        // split.
        await _playwrightService.SetDownloadPeriodAsync(start, end);
        int totalRecords = await _playwrightService.CountRecordsOnCurrentPageAsync();

        if (totalRecords >= PlaywrightService.RecordsLimitCount)
        {
            StatusMessage = $"Se encontraron {totalRecords} {downloadType}. Descargando por días...";
            string lastFolder = string.Empty;

            DateTime day = start;
            // day keeps the time of start and moves forward one day per pass. With start at 00:00
            // on day 1 and end at 23:59:59 on day 3, the loop runs three times; a start with a
            // time other than 00:00 shifts each endOfDay by the same amount.
            while (day <= end)
            {
                // Check for daily limit before processing each day
                if (!string.IsNullOrWhiteSpace(_playwrightService.ErrorMessage) && 
                    _playwrightService.ErrorMessage.Contains("límite de 2,000"))
                {
                    StatusMessage = "⚠️ Límite diario de descargas alcanzado (2,000 máximo)";
                    break;
                }

                var endOfDay = day.AddHours(23).AddMinutes(59).AddSeconds(59);

                // Formatear fecha en español: "17 de febrero de 2026"
                string dayFormatted = day.ToString("d 'de' MMMM 'de' yyyy", 
                    System.Globalization.CultureInfo.GetCultureInfo("es-ES"));

                await _playwrightService.SetDownloadPeriodAsync(day, endOfDay);

                StatusMessage = $"Descargando {downloadType} del {dayFormatted}...";
                var stat = await ExecuteDownloadOnCurrentPageAsync();
                stats.Add(stat.TotalCfdi, stat.TotalCancelled, stat.TotalDownloaded, stat.TotalFailed, stat.Path);
                // lastFolder takes each day's path, even an empty one, so only the last day's
                // folder is counted at the end.
                lastFolder = stat.Path;

                StatusMessage = $"Descargadas {stat.TotalDownloaded} de {stat.TotalCfdi} {downloadType} del {dayFormatted}";
                
                // Small delay between days
                await Task.Delay(500);
                
                day = day.AddDays(1);
            }

            if (!string.IsNullOrEmpty(lastFolder))
            {
                // Al final, contamos los archivos en la carpeta
                stats.NumberOfXmlInFolder = Directory.GetFiles(lastFolder, "*.xml").Length;
            }
        }
        else
        {
            StatusMessage = $"Descargando {totalRecords} {downloadType}...";
            var stat = await ExecuteDownloadOnCurrentPageAsync();
            stats.Add(stat.TotalCfdi, stat.TotalCancelled, stat.TotalDownloaded, stat.TotalFailed, stat.Path);

            // Contamos los archivos en la carpeta
            stats.NumberOfXmlInFolder = Directory.GetFiles(stat.Path, "*.xml").Length;
        }

        return stats;
    }

    /// <summary>
    /// Ejecuta DownloadCfdiFromCurrentPageAsync con el Progress<double> correcto
    /// y devuelve una tupla (total, cancelled, downloaded, failed, path).
    /// </summary>
    private async Task<(int TotalCfdi, int TotalCancelled, int TotalDownloaded, int TotalFailed, string Path)> ExecuteDownloadOnCurrentPageAsync()
    {
        // Progress<double> captures the synchronization context of the thread that creates it, so
        // reports are posted back to that thread, normally the UI thread, before setting Progress.
        var progress = new Progress<double>(p =>
        {
            Progress = p;
        });

        // The selected user and both download options are passed to every page download.
        return await _playwrightService.DownloadCfdiFromCurrentPageAsync(JUserSelected,
            DownloadCanceledXml, DownloadXmlAlreadyDownloaded, progress);
    }

    private async Task ShowResultsAsync(DownloadStats stats)
    {
        // The results dialog is built on the dispatcher. The daily-limit text is read from
        // ErrorMessage here, before DownloadAsync's finally block clears it.
        await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            ResultsOfDownloadViewModel vm = new()
            {
                TotalCfdi = stats.TotalCfdi,
                TotalCancelled = stats.TotalCancelled,
                TotalDownloaded = stats.TotalDownloaded,
                TotalFailed = stats.TotalFailed,
                TotalCfdiInFolder = stats.NumberOfXmlInFolder,
                FolderPath = stats.FolderPath
            };

            // Check for daily limit warning
            if (!string.IsNullOrWhiteSpace(_playwrightService.ErrorMessage) && 
                _playwrightService.ErrorMessage.Contains("límite de 2,000"))
            {
                // With TotalDownloaded at 0 the message says nothing was downloaded; otherwise it
                // states how many files were downloaded before the limit.
                string warningDetails = vm.TotalDownloaded > 0 
                    ? $"Se descargaron {vm.TotalDownloaded} CFDI(s) antes de alcanzar el límite."
                    : "No se descargó ningún archivo porque se alcanzó el límite de descarga inmediatamente.";
                
                vm.LimitWarningMessage = $"Se ha alcanzado el límite diario de descargas (2,000 archivos máximo por día). {warningDetails}";
                ShowWarning(vm.LimitWarningMessage);
            }

            await _dialogService.ShowDialogAsync(vm);
        });
    }

    private async Task LoadJUsersAsync()
    {
        var users = await UsersService.GetUsersAsync();
        // The existing collection is cleared and refilled instead of replaced, so bindings to
        // JUsers stay attached. The first user is then selected if there is one.
        JUsers.Clear();

        foreach (var user in users)
        {
            JUsers.Add(user);
        }

        if (JUsers.Count >= 1) JUserSelected = JUsers[0];

        await Task.CompletedTask;
    }

    [RelayCommand]
    private async Task GetCaptcha()
    {
        // Login stays disabled while the captcha loads and is enabled only after the image
        // downloads successfully.
        CanLogin = false;

        try
        {
            await InitializePlaywrightServiceIfNeeded();
            CaptchaImage = await _playwrightService.DownloadCaptcha();
            CanLogin = true;
        }
        catch (Exception)
        {
            ShowError($"No se pudo descargar la imagen del captcha, revise su conexión a internet.");
        }
    }

    private async Task InitializePlaywrightServiceIfNeeded()
    {
        // There are three cases: an uninitialized browser is started; a logged-in browser is shut
        // down and started again so the captcha comes from a new session; an initialized browser
        // without a session is reused as is.
        if (!_playwrightService.IsInitialized)
        {
            await _playwrightService.InitializeAsync(HeadlessBrowser);
        }
        else if (_playwrightService.IsLogged)
        {
            await UnloadedAsync();
            await _playwrightService.InitializeAsync(HeadlessBrowser);
        }
    }

    [RelayCommand]
    private void SetPastMonth()
    {
        // Sets the range from the first day of the previous month at 00:00 to 23:59:59 on the day
        // before the first of the current month. AddMonths handles the move from January back to
        // December of the previous year.
        InitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
        FinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)
            .AddDays(-1).AddHours(23).AddMinutes(59).AddSeconds(59);
    }

    [RelayCommand]
    private void SetCurrentMonth()
    {
        // Going to the first of the next month and then back one day gives the right last day for
        // months of 28 to 31 days.
        InitialDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        FinalDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)
            .AddMonths(1).AddDays(-1).AddHours(23).AddMinutes(59).AddSeconds(59);
    }

    /// <summary>
    /// No work is done here; the loading steps run in the LoadedAsync command.
    /// </summary>
    public override Task OnLoadAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>Resetea todos los campos controlados por el View al estado inicial.</summary>
    private void ResetState()
    {
        // The user list, dates and download options are kept; only the credentials, captcha,
        // session flags and progress are cleared.
        Rfc = string.Empty;
        Password = string.Empty;
        CaptchaText = string.Empty;
        CaptchaImage = null;
        IsLoggedIn = false;
        CanLogin = false;
        CanLogout = false;
        CanDownload = false;
        LoggedInUserName = string.Empty;
        Progress = 0;
    }

    public override async Task OnUnloadAsync()
    {
        // Cancelar descargas activas y cerrar el navegador de forma segura
        CanDownload = false;
        
        // Shutdown errors are ignored so leaving the window cannot fail; ResetState runs afterward
        // in every case.
        try
        {
            if (_playwrightService.IsInitialized)
            {
                await _playwrightService.ShutdownAsync();
            }
        }
        catch (Exception)
        {
            // No queremos que falle al salir de la ventana
        }
        
        // Siempre resetear el estado
        ResetState();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _playwrightService.IsInitialized)
        {
            // Blocks on the asynchronous shutdown because Dispose cannot be awaited.
            _playwrightService.ShutdownAsync().GetAwaiter().GetResult();
        }

        base.Dispose(disposing);
    }

    [RelayCommand]
    private void SelectNextUser()
    {
        if (JUsers == null || JUsers.Count == 0) return;

        var currentIndex = JUserSelected != null ? JUsers.IndexOf(JUserSelected) : -1;
        // The selection wraps: from the last user, or when nothing is selected, it goes to the
        // first. With three users, index 2 goes to index 0.
        if (currentIndex == -1 || currentIndex >= JUsers.Count - 1)
        {
            JUserSelected = JUsers[0];
        }
        else
        {
            JUserSelected = JUsers[currentIndex + 1];
        }
    }

    [RelayCommand]
    private void SelectPreviousUser()
    {
        if (JUsers == null || JUsers.Count == 0) return;

        var currentIndex = JUserSelected != null ? JUsers.IndexOf(JUserSelected) : -1;
        // The selection wraps: from index 0, or when nothing is selected (-1), it goes to the last
        // user.
        if (currentIndex <= 0)
        {
            JUserSelected = JUsers[^1];
        }
        else
        {
            JUserSelected = JUsers[currentIndex - 1];
        }
    }

    [RelayCommand]
    private async Task AutocompleteAndFocusAsync()
    {
        await AutocompleteUserInfoAsync();

        IsCaptchaFocused = false;
        IsCaptchaFocused = true;
    }

    [RelayCommand]
    private async Task SaveConfigurationAsync()
    {
        // bool.ToString writes "True" or "False", which bool.TryParse in RetrieveSettingsAsync
        // reads back.
        await ConfigurationService.SaveOrUpdateConfigurationAsync("DownloadXmlAlreadyDownloaded", DownloadXmlAlreadyDownloaded.ToString());
        await ConfigurationService.SaveOrUpdateConfigurationAsync("DownloadCanceledXml", DownloadCanceledXml.ToString());
        await ConfigurationService.SaveOrUpdateConfigurationAsync("HeadlessBrowser", HeadlessBrowser.ToString());

        ShowSuccess("Configuración Guardada Correctamente");
    }

    private async Task RetrieveSettingsAsync()
    {
        var alreadyDownloadedSetting = await ConfigurationService.RetrieveConfigurationAsync("DownloadXmlAlreadyDownloaded");
        // A missing or unparseable value leaves the current property value unchanged.
        if (bool.TryParse(alreadyDownloadedSetting.Value, out var downloadXmlAlreadyDownloaded))
        {
            DownloadXmlAlreadyDownloaded = downloadXmlAlreadyDownloaded;
        }

        var canceledXmlSetting = await ConfigurationService.RetrieveConfigurationAsync("DownloadCanceledXml");
        if (bool.TryParse(canceledXmlSetting.Value, out var downloadCanceledXml))
        {
            DownloadCanceledXml = downloadCanceledXml;
        }

        var headlessBrowserSetting = await ConfigurationService.RetrieveConfigurationAsync("HeadlessBrowser");
        if (bool.TryParse(headlessBrowserSetting.Value, out var headlessBrowser))
        {
            HeadlessBrowser = headlessBrowser;
        }
    }
}
