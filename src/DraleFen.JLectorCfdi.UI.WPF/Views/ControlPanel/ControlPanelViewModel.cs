/*
 * Drives a WPF control panel for CFDI. After loading the registered users, it asks CfdiService for
 * the selected user's stored periods to build the year list and month buttons. For the chosen
 * month it fills paired income and expense counters with count and sum queries filtered by ER,
 * Estatus and EstatusCancelacion. Separately, it reads XML from a folder, keeps the CFDI whose
 * issuer or receiver RFC matches the user, checks their status and holds them in CfdiLoaded, which
 * feeds three Excel reports and a save to the database. The long operations share one
 * CancellationTokenSource field, replaced when each starts and disposed in its finally block, and
 * they report progress and step text through dispatcher calls.
 */
#pragma warning disable MVVMTK0045 // Using [ObservableProperty] on fields is not AOT compatible for WinRT
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.Application.Services.Reports;
using DraleFen.JLectorCfdi.CfdiStatus;
using DraleFen.JLectorCfdi.Models;
using DraleFen.JLectorCfdi.Reports;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.ControlPanel;

internal partial class ControlPanelViewModel : ViewModelBase
{
    /// <summary>
    /// Lista los periodos disponibles (años y meses) de los CFDI del usuario
    /// </summary>
    private List<DateOnly> _allPeriods = [];

    /// <summary>
    /// Se utiliza para permitir la cancelación de tareas de larga duración
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new();

    /// <summary>
    /// Text of the last update: read from CfdiService when a user is selected, or set to the local
    /// time of a successful save. It is emptied on user change and unload.
    /// </summary>
    [ObservableProperty]
    private string _lastUpdate = string.Empty;

    /// <summary>
    /// Set true only after a user is selected and that user's periods and last update have been
    /// loaded; unload sets it back to false.
    /// </summary>
    [ObservableProperty]
    private bool _canLoadCfdi;

    /// <summary>
    /// True while LoadCfdiAsync runs; every exit path of that method, including the early returns,
    /// sets it back to false.
    /// </summary>
    [ObservableProperty]
    private bool _isUpsertingCfdis;

    /// <summary>
    /// Cleared when the user changes or a load starts; set true only when a load ends with at least
    /// one CFDI in CfdiLoaded.
    /// </summary>
    [ObservableProperty]
    private bool _canGenerateReport;

    /// <summary>
    /// Replaced with a new collection on each load rather than filled in place; set to null on
    /// unload.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<JDownloadUser> _users = [];

    /// <summary>
    /// CFDI read from disk for the selected user after the RFC filter and status check; the input
    /// of all reports and of the save. It can be null after a user change or unload, which is why
    /// the commands check for null.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Cfdi> _cfdiLoaded = [];

    /// <summary>
    /// Heading of the income cards; SelectMonthAsync appends the full month name, and a user change
    /// or unload restores the plain text.
    /// </summary>
    [ObservableProperty]
    private string _ingresosText = "Ingresos";

    /// <summary>
    /// Heading of the expense cards, updated and reset together with IngresosText.
    /// </summary>
    [ObservableProperty]
    private string _gastosText = "Gastos";

    /// <summary>
    /// Enabled together with CanGenerateReport, only when a load leaves CfdiLoaded with at least
    /// one item.
    /// </summary>
    [ObservableProperty]
    private bool _canSaveStatus;

    /// <summary>
    /// Most commands return early while this is null.
    /// </summary>
    [ObservableProperty]
    private JDownloadUser? _selectedUser;

    /// <summary>
    /// Lista de años disponibles en los CFDI.
    /// </summary>
    /// <remarks>
    /// Se rellena cuando el usuario selecciona un usuario.
    /// </remarks>
    [ObservableProperty]
    private ObservableCollection<int> _availableYears = [];

    /// <summary>
    /// Null when the user has no periods; LoadPeriods sets it to the newest year.
    /// </summary>
    [ObservableProperty]
    private int? _selectedYear;

    /// <summary>
    /// Receives a three-letter month label and runs: mark the button, set CurrentDate, zero the
    /// cards, query them again, then rename the headings. Example: "Mar" with year 2024 gives
    /// CurrentDate 2024-03-01 and headings "Ingresos de Marzo" and "Gastos de Marzo".
    /// </summary>
    [RelayCommand]
    private async Task SelectMonthAsync(string month)
    {
        // La lista de años no debe estar vacía
        if (SelectedUser is null || SelectedYear is null)
            return;

        CheckMonth(month); // Cambia el fondo del botón según el mes seleccionado

        // Obtiene el mes a partir de la abreviatura del mes
        int monthNumber = GetMonthNumber(month);

        // The day is fixed at 1 because the card queries and the IVA report only compare the year
        // and month of CurrentDate.
        CurrentDate = new DateOnly((int)SelectedYear, monthNumber, 1);

        // Zeroing first keeps the previous month's figures from showing while the queries are
        // awaited.
        ResetCards();

        await SetCards();

        // Se cambian las descripciones de ingresos y gastos
        string fullMonth = GetFullMonthName(month);
        IngresosText = $"Ingresos de {fullMonth}";
        GastosText = $"Gastos de {fullMonth}";
    }

    /// <summary>
    /// An unrecognized label yields an empty string, so the headings end with "de " and no name.
    /// </summary>
    private static string GetFullMonthName(string month) => month switch
    {
        "Ene" => "Enero",
        "Feb" => "Febrero",
        "Mar" => "Marzo",
        "Abr" => "Abril",
        "May" => "Mayo",
        "Jun" => "Junio",
        "Jul" => "Julio",
        "Ago" => "Agosto",
        "Sep" => "Septiembre",
        "Oct" => "Octubre",
        "Nov" => "Noviembre",
        "Dic" => "Diciembre",
        _ => string.Empty
    };

    /// <summary>
    /// An unrecognized label falls back to 1, so it selects January.
    /// </summary>
    private static int GetMonthNumber(string month) => month switch
    {
        "Ene" => 1,
        "Feb" => 2,
        "Mar" => 3,
        "Abr" => 4,
        "May" => 5,
        "Jun" => 6,
        "Jul" => 7,
        "Ago" => 8,
        "Sep" => 9,
        "Oct" => 10,
        "Nov" => 11,
        "Dic" => 12,
        _ => 1
    };

    /// <summary>
    /// Cambia el fondo del <see cref="Button"/> de meses según el mes seleccionado por el usuario.
    /// </summary>
    /// <param name="month">Mes seleccionado</param>
    private void CheckMonth(string month)
    {
        // Sets only the flag of the matching month to true and does not touch the others; an
        // unrecognized label changes nothing.
        switch (month)
        {
            case "Ene":
                IsEneIsChecked = true;
                break;
            case "Feb":
                IsFebIsChecked = true;
                break;
            case "Mar":
                IsMarIsChecked = true;
                break;
            case "Abr":
                IsAbrIsChecked = true;
                break;
            case "May":
                IsMayIsChecked = true;
                break;
            case "Jun":
                IsJunIsChecked = true;
                break;
            case "Jul":
                IsJulIsChecked = true;
                break;
            case "Ago":
                IsAgoIsChecked = true;
                break;
            case "Sep":
                IsSepIsChecked = true;
                break;
            case "Oct":
                IsOctIsChecked = true;
                break;
            case "Nov":
                IsNovIsChecked = true;
                break;
            case "Dic":
                IsDicIsChecked = true;
                break;
        }
    }

    /// <summary>
    /// Signals the token source currently held in the shared field, which is the one created by the
    /// most recently started long operation.
    /// </summary>
    [RelayCommand]
    private async Task CancelOperation()
    {
        await _cancellationTokenSource.CancelAsync();
    }

    /// <summary>
    /// Only the full month name in meses decides the result, for example "Marzo" gives 3; any other
    /// text gives 0.
    /// </summary>
    private static int GetGlobalInformationMonth(string periodicidad, string meses) =>
        meses switch
        {
            "Enero" => 1,
            "Febrero" => 2,
            "Marzo" => 3,
            "Abril" => 4,
            "Mayo" => 5,
            "Junio" => 6,
            "Julio" => 7,
            "Agosto" => 8,
            "Septiembre" => 9,
            "Octubre" => 10,
            "Noviembre" => 11,
            "Diciembre" => 12,
            _ => 0
        };

    /// <summary>
    /// Carga los periodos disponibles (años y meses) de los CFDI del usuario en la interfaz de usuario.
    /// </summary>
    [RelayCommand]
    private async Task LoadIssuedAsync()
    {
        // Cards are zeroed first because LoadPeriods can return early with no year, and they would
        // otherwise keep the previous values.
        ResetCards();

        await LoadPeriods();
    }

    /// <summary>
    /// Chains the period selection: periods, years in descending order, newest year, month buttons,
    /// then the latest month. Example: periods 2023-11, 2024-01 and 2024-03 give years [2024,
    /// 2023]; 2024 is selected, only Ene and Mar are shown, and Mar is selected.
    /// </summary>
    private async Task LoadPeriods()
    {
        if (SelectedUser is null)
            return;

        // The whole list is replaced and kept in the field so that later year changes can
        // recompute the visible months without another query.
        _allPeriods = await CfdiService.GetPeriodsFromUserAsync(SelectedUser);

        // Carga la lista de años donde hay datos.
        var years = _allPeriods
            .Select(p => p.Year)
            .Distinct()
            .OrderByDescending(y => y) // Los más recientes primero
            .ToList();

        // A new collection is assigned rather than clearing the old one.
        AvailableYears = new ObservableCollection<int>(years);

        // Se selecciona automáticamente el año más reciente.
        SelectedYear = AvailableYears.Count > 0 ? AvailableYears.First() : null;

        // Si no hay meses disponibles, se ocultan todos
        if (SelectedYear is null)
        {
            // With no year, every month button is hidden so that buttons from a previously
            // selected user do not remain visible.
            IsEneVisible = false;
            IsFebVisible = false;
            IsMarVisible = false;
            IsAbrVisible = false;
            IsMayVisible = false;
            IsJunVisible = false;
            IsJulVisible = false;
            IsAgoVisible = false;
            IsSepVisible = false;
            IsOctVisible = false;
            IsNovVisible = false;
            IsDicVisible = false;

            return;
        }

        // The month buttons and month selection are driven explicitly from here once a year
        // exists.
        await SelectedYearChanged(SelectedYear);
    }

    /// <summary>
    /// When the user changes, clears the loaded CFDI, the report flags and the card values so
    /// reports cannot mix data from two users, then loads periods and the last update. A null user
    /// returns before clearing anything.
    /// </summary>
    [RelayCommand]
    private async Task OnSelectedUserChangedAsync()
    {
        // No hay necesidad de cargar años y meses cuando no hay usuario seleccionado
        if (SelectedUser is null)
            return;

        CanGenerateReport = false;

        // Limpiar las listas de CFDI cargados y estadísticas
        CfdiLoaded?.Clear();
        // Null rather than empty; the commands treat null as nothing loaded.
        CfdiLoaded = null;
        IngresosText = "Ingresos";
        GastosText = "Gastos";
        LastUpdate = string.Empty;
        ResetCards();

        await LoadPeriods();

        // Runs after the periods, so the full month selection has finished before the last-update
        // text appears.
        await GetLastCfdiUpdate();

        // Loading from disk is enabled only at the end, after both queries have succeeded.
        CanLoadCfdi = true;
    }

    private async Task GetLastCfdiUpdate()
    {
        // The null-forgiving operator relies on the single caller having returned already when
        // SelectedUser is null.
        LastUpdate = await CfdiService.GetLastCfdiUpdate(SelectedUser!);
    }

    /// <summary>
    /// Fills the fourteen card values with twelve count queries and two sum queries, run one after
    /// another for the year and month of CurrentDate. Issued and received counts take any status;
    /// the sum and vigentes count require Estatus "V" and the cancelled count requires "C". The
    /// last three counts use the EstatusCancelacion codes "EP", "PV" and "SR" that
    /// GetEstatusCancelacionAcronyms writes when saving.
    /// </summary>
    private async Task SetCards()
    {
        if (SelectedUser is null)
            return;

        // INGRESOS

        int cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "E" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        IngEmitidos = cfdiCount;

        // Only CFDI with Estatus "V" are summed, so cancelled ones do not change the amount:
        // totals of 100 (V) and 50 (C) give 100.
        decimal cfdiSum = await CfdiService.QuerySumAmountsAsync(
            SelectedUser,
            x => x.ER == "E" && x.Estatus == "V" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month,
            x => x.Total
        );

        IngMonto = cfdiSum;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "E" && x.Estatus == "V" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        IngVigentes = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "E" && x.Estatus == "C" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        IngCancelados = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "E" && x.EstatusCancelacion == "EP" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        IngCancEnProceso = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "E" && x.EstatusCancelacion == "PV" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        IngCancPorPlazoVencido = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "E" && x.EstatusCancelacion == "SR" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        IngSolicitudesRechazadas = cfdiCount;

        // GASTOS

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser,
            x => x.ER == "R" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        GtsRecibidos = cfdiCount;

        cfdiSum = await CfdiService.QuerySumAmountsAsync(
            SelectedUser, 
            x => x.ER == "R" && x.Estatus == "V" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month,
            x => x.Total
        );

        GtsMonto = cfdiSum;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "R" && x.Estatus == "V" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        GtsVigentes = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "R" && x.Estatus == "C" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        GtsCancelados = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "R" && x.EstatusCancelacion == "EP" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        GtsCancEnProceso = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "R" && x.EstatusCancelacion == "PV" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        GtsCancPorPlazoVencido = cfdiCount;

        cfdiCount = await CfdiService.QueryCountAsync(
            SelectedUser, 
            x => x.ER == "R" && x.EstatusCancelacion == "SR" && x.Fecha.Year == CurrentDate.Year && x.Fecha.Month == CurrentDate.Month
        );

        GtsSolicitudesRechazadas = cfdiCount;
    }

    /// <summary>
    /// Sets all fourteen card values to zero, amounts included.
    /// </summary>
    private void ResetCards()
    {
        IngEmitidos = 0;
        IngMonto = 0;
        IngVigentes = 0;
        IngCancelados = 0;
        IngCancEnProceso = 0;
        IngCancPorPlazoVencido = 0;
        IngSolicitudesRechazadas = 0;

        GtsRecibidos = 0;
        GtsMonto = 0;
        GtsVigentes = 0;
        GtsCancelados = 0;
        GtsCancEnProceso = 0;
        GtsCancPorPlazoVencido = 0;
        GtsSolicitudesRechazadas = 0;
    }

    /// <summary>
    /// Ignores both a null year and 0.
    /// </summary>
    [RelayCommand]
    private async Task OnSelectedYearChanged()
    {
        if (SelectedYear is null or 0)
            return;

        await SelectedYearChanged(SelectedYear);
    }

    /// <summary>
    /// An extra null guard, since LoadPeriods calls this directly with a nullable value.
    /// </summary>
    private async Task SelectedYearChanged(int? value)
    {
        if (value is null)
            return;

        await SetAvailablePeriodsVisible(value); // Cambia los periodos que se muestran dependiendo del año seleccionado
    }

    /// <summary>
    /// Se encarga de ocultar y mostrar los botones de meses según la disponibilidad de CFDI por cada mes
    /// del año.
    /// </summary>
    /// <param name="value">Año para evaluar los meses con CFDI disponibles</param>
    private async Task SetAvailablePeriodsVisible(int? value)
    {
        if (value is null)
            return;

        // Set of month numbers that have periods in the chosen year, for example {1, 3} for 2024
        // in the example above.
        var monthsForSelectedYear = _allPeriods
            .Where(p => p.Year == value.Value)
            .Select(p => p.Month)
            .ToHashSet();

        // Actualizar propiedades públicas para controlar la visibilidad en la interfaz de usuario.
        IsEneVisible = monthsForSelectedYear.Contains(1);
        // Each button is visible only if its month number is in the set.
        IsFebVisible = monthsForSelectedYear.Contains(2);
        IsMarVisible = monthsForSelectedYear.Contains(3);
        IsAbrVisible = monthsForSelectedYear.Contains(4);
        IsMayVisible = monthsForSelectedYear.Contains(5);
        IsJunVisible = monthsForSelectedYear.Contains(6);
        IsJulVisible = monthsForSelectedYear.Contains(7);
        IsAgoVisible = monthsForSelectedYear.Contains(8);
        IsSepVisible = monthsForSelectedYear.Contains(9);
        IsOctVisible = monthsForSelectedYear.Contains(10);
        IsNovVisible = monthsForSelectedYear.Contains(11);
        IsDicVisible = monthsForSelectedYear.Contains(12);

        // The set is not empty when the year came from AvailableYears, because every listed year
        // has at least one period. The latest month is selected: {1, 3} gives 3, which becomes
        // "Mar".
        string month = GetMonthString(monthsForSelectedYear.Max());
        await SelectMonthAsync(month);
    }

    /// <summary>
    /// Obtiene la abreviatura del mes
    /// </summary>
    /// <param name="month">Mes a evaluar</param>
    /// <returns>Abreviatura del mes</returns>
    private static string GetMonthString(int month) => month switch
    {
        1 => "Ene",
        2 => "Feb",
        3 => "Mar",
        4 => "Abr",
        5 => "May",
        6 => "Jun",
        7 => "Jul",
        8 => "Ago",
        9 => "Sep",
        10 => "Oct",
        11 => "Nov",
        12 => "Dic",
        _ => "Ene"
    };

    [ObservableProperty]
    private string _actualProcess = string.Empty;

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private int _ingEmitidos;

    [ObservableProperty]
    private decimal _ingMonto;

    [ObservableProperty]
    private int _ingVigentes;

    [ObservableProperty]
    private int _ingCancelados;

    [ObservableProperty]
    private int _ingCancEnProceso;

    [ObservableProperty]
    private int _ingCancPorPlazoVencido;

    [ObservableProperty]
    private int _ingSolicitudesRechazadas;

    [ObservableProperty]
    private int _gtsRecibidos;

    [ObservableProperty]
    private decimal _gtsMonto;

    [ObservableProperty]
    private int _gtsVigentes;

    [ObservableProperty]
    private int _gtsCancelados;

    [ObservableProperty]
    private int _gtsCancEnProceso;

    [ObservableProperty]
    private int _gtsCancPorPlazoVencido;

    [ObservableProperty]
    private int _gtsSolicitudesRechazadas;

    [ObservableProperty]
    private DateOnly _currentDate;

    [ObservableProperty]
    private bool _isEneVisible;

    [ObservableProperty]
    private bool _isFebVisible;

    [ObservableProperty]
    private bool _isMarVisible;

    [ObservableProperty]
    private bool _isAbrVisible;

    [ObservableProperty]
    private bool _isMayVisible;

    [ObservableProperty]
    private bool _isJunVisible;

    [ObservableProperty]
    private bool _isJulVisible;

    [ObservableProperty]
    private bool _isAgoVisible;

    [ObservableProperty]
    private bool _isSepVisible;

    [ObservableProperty]
    private bool _isOctVisible;

    [ObservableProperty]
    private bool _isNovVisible;

    [ObservableProperty]
    private bool _isDicVisible;

    [ObservableProperty]
    private bool _isEneIsChecked;

    [ObservableProperty]
    private bool _isFebIsChecked;

    [ObservableProperty]
    private bool _isMarIsChecked;

    [ObservableProperty]
    private bool _isAbrIsChecked;

    [ObservableProperty]
    private bool _isMayIsChecked;

    [ObservableProperty]
    private bool _isJunIsChecked;

    [ObservableProperty]
    private bool _isJulIsChecked;

    [ObservableProperty]
    private bool _isAgoIsChecked;

    [ObservableProperty]
    private bool _isSepIsChecked;

    [ObservableProperty]
    private bool _isOctIsChecked;

    [ObservableProperty]
    private bool _isNovIsChecked;

    [ObservableProperty]
    private bool _isDicIsChecked;

    /// <summary>
    /// Loads the registered users into a new collection for the user selector.
    /// </summary>
    private async Task RetrieveRegisteredUsersAsync()
    {
        var users = await UsersService.GetUsersAsync();
        Users = new ObservableCollection<JDownloadUser>(users);
    }

    /// <summary>
    /// Loading only fetches the users; periods and cards wait until a user is selected.
    /// </summary>
    public override async Task OnLoadAsync()
    {
        await RetrieveRegisteredUsersAsync();
    }

    /// <summary>
    /// Returns the panel to its initial state: collections cleared and nulled, flags off, headings
    /// and last update restored, months hidden and cards zeroed. _allPeriods is cleared in place.
    /// </summary>
    public override async Task OnUnloadAsync()
    {
        Users?.Clear();
        Users = null;
        AvailableYears?.Clear();
        AvailableYears = null;
        CfdiLoaded?.Clear();
        CfdiLoaded = null;
        CanLoadCfdi = false;
        CanGenerateReport = false;
        _allPeriods.Clear();
        IngresosText = "Ingresos";
        GastosText = "Gastos";
        LastUpdate = string.Empty;
        IsEneVisible = false;
        IsFebVisible = false;
        IsMarVisible = false;
        IsAbrVisible = false;
        IsMayVisible = false;
        IsJunVisible = false;
        IsJulVisible = false;
        IsAgoVisible = false;
        IsSepVisible = false;
        IsOctVisible = false;
        IsNovVisible = false;
        IsDicVisible = false;
        ResetCards();
    }

    /// <summary>
    /// Reads XML from a chosen folder, keeps the CFDI of the selected user, checks their status and
    /// stores the result in CfdiLoaded. Report and save buttons are disabled while this runs and
    /// are enabled afterwards only if CfdiLoaded has items.
    /// </summary>
    [RelayCommand]
    private async Task LoadCfdiAsync()
    {
        IsUpsertingCfdis = true;
        CanGenerateReport = false;
        CanSaveStatus = false;

        if (SelectedUser is null)
        {
            IsUpsertingCfdis = false;
            return;
        }

        string? folderPath = PathPicker.ShowSelectFolderDialog("Seleccione la carpeta con XML", "Archivos xml (*.xml)|*.xml");
        // A cancelled dialog yields null or blank, which ends the command quietly.
        if (folderPath is null || string.IsNullOrWhiteSpace(folderPath))
        {
            IsUpsertingCfdis = false;
            return;
        }

        if (!Directory.Exists(folderPath))
        {
            ShowWarning("El directorio seleccionado no existe.");
            IsUpsertingCfdis = false;
            return;
        }

        // A new token source for this run; the previous one was disposed in the finally block of
        // the last operation.
        _cancellationTokenSource = new CancellationTokenSource();
        Progress<double> progress = new();
        // The handler is removed in finally so that repeated runs do not stack handlers.
        progress.ProgressChanged += ChangeProgress;

        try
        {
            ChangeActualProcess("Leyendo CFDI...");
            // The constructor argument is passed through as given; the reader also searches nested
            // folders.
            var reader = new StandardCfdiReader(6)
            {
                SearchXmlInSubFolders = true
            };
            var cfdis = await reader.ReadFromFolderAsync(folderPath, _cancellationTokenSource.Token, progress);

            await Task.Run(() =>
            {
                // Runs the filter on a worker thread. A CFDI is kept when either its issuer or its
                // receiver RFC equals the user's RFC, and a null user RFC is compared as an empty
                // string.
                cfdis = [.. cfdis.Where(c => c.Emisor.RFC == (SelectedUser.RFC ?? "") || c.Receptor.RFC == (SelectedUser.RFC ?? ""))];
            });

            ChangeActualProcess("Consultando estatus de CFDI...");

            // Only the filtered CFDI are checked, using the same token and progress reporter as
            // the read.
            await ConsultorEstatus.CheckCollectionStatusAsync(cfdis, _cancellationTokenSource.Token, progress);

            // Assigned only when every step completes; on an error or a cancellation CfdiLoaded
            // keeps its previous value.
            CfdiLoaded = [.. cfdis];
        }
        catch (Exception ex)
        {
            // A cancellation also ends here, showing the exception's message.
            ShowError(ex.Message);
        }
        finally
        {
            ChangeActualProcess(string.Empty);
            _cancellationTokenSource.Dispose();
            IsUpsertingCfdis = false;
            progress.ProgressChanged -= ChangeProgress;

            // Uses whatever CfdiLoaded holds after the run, so after a failure the flags follow
            // the earlier collection.
            if (CfdiLoaded?.Count > 0)
            {
                CanGenerateReport = true;
                CanSaveStatus = true;
            }
        }
    }

    /// <summary>
    /// Compares the loaded CFDI with the database through GetCancelledCfdisAsync and exports only
    /// those that CfdiService returns, as an Excel report that is then opened.
    /// </summary>
    [RelayCommand]
    private async Task GenerateStatusReportAsync()
    {
        if (SelectedUser is null || CfdiLoaded is null || CfdiLoaded.Count == 0)
        {
            ShowInfo("No hay CFDI cargados en memoria para generar el reporte comparativo.");
            return;
        }

        // The report steps in this method do not receive this token; it is created and disposed
        // here like in the other commands.
        _cancellationTokenSource = new CancellationTokenSource();
        Progress<double> progress = new();
        progress.ProgressChanged += ChangeProgress;

        try
        {
            ChangeActualProcess("Generando reporte comparativo de estatus...");

            var cfdisWithDiffStatus = await CfdiService.GetCancelledCfdisAsync(SelectedUser, [.. CfdiLoaded]);

            // An empty result means no discrepancies; the return still runs the finally block.
            if (cfdisWithDiffStatus.Count == 0)
            {
                ShowSuccess("Análisis completado. Los estatus de los CFDI coinciden perfectamente con la base de datos.");
                return;
            }

            ChangeActualProcess("Exportando a Excel...");

            string? reportRoute = PathPicker.ShowSaveFileDialog("Seleccione la ruta para guardar el reporte de Excel", "Libro de Excel (*.xlsx)|*.xlsx");
            // A cancelled save dialog ends the command without a message.
            if (string.IsNullOrEmpty(reportRoute))
                return;

            // These settings match those used by the IVA report.
            var reportSettings = new CfdiReportSettings
            {
                SelectedReportType = "Reporte de los CFDI con conversión a MXN",
                ReportRoute = reportRoute,
                NegativeEgress = false,
                MaximumDecimals = 6,
                RemoveEmptyColumns = true,
                FontName = "Aptos",
                FontSize = "9"
            };

            // Each text reported by the export is shown as the current step.
            var progressReporter = new Progress<string>(p => ChangeActualProcess(p));
            CfdiReportService service = new();
            await service.ExportReportAsync(
                cfdis: cfdisWithDiffStatus,
                settings: reportSettings,
                progress: progressReporter
            ).ConfigureAwait(false);

            // Abrir el libro de Excel
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = reportRoute
            });

            // N0 prints the count with group separators and no decimals, for example 1234 as
            // "1,234" under a culture that uses commas.
            ShowInfo($"Análisis completado. Se detectaron {cfdisWithDiffStatus.Count:N0} CFDI con discrepancias de estatus entre los archivos locales y la base de datos.");
        }
        catch (Exception ex)
        {
            ShowError("Error al generar el reporte: " + ex.Message);
        }
        finally
        {
            ChangeActualProcess(String.Empty);
            _cancellationTokenSource.Dispose();
            progress.ProgressChanged -= ChangeProgress;
        }
    }

    /// <summary>
    /// Exports the payment complements of the loaded CFDI. At least one CFDI must have
    /// TipoComprobante exactly "Pago". This command creates no token source and no progress
    /// reporter.
    /// </summary>
    [RelayCommand]
    private async Task GeneratePaymentsReportAsync()
    {
        if (CfdiLoaded is null || !CfdiLoaded.Any(x => x.Comprobante.TipoComprobante == "Pago"))
        {
            ShowInfo("No hay CFDI de pagos cargados en memoria para generar el reporte de complementos de pagos.");
            return;
        }

        string reportRoute = PathPicker.ShowSaveFileDialog("Seleccione la ruta para guardar el reporte de Excel", "Libro de Excel (*.xlsx)|*.xlsx");
        if (string.IsNullOrEmpty(reportRoute))
            return;

        ChangeActualProcess("Exportando a Excel...");
        try
        {
            // Any existing file at the chosen path is deleted first. File.Delete does nothing for
            // a missing file, and a failure such as a locked file ends the command with an error.
            File.Delete(reportRoute);
        }
        catch (Exception ex)
        {
            ChangeActualProcess(string.Empty);
            ShowError("Error al generar el reporte: " + ex.Message);
            return;
        }
        // Export errors are collected in report.Exceptions instead of being thrown, and they are
        // shown joined by newlines.
        CfdiExcelReport report = new();
        await report.ExportPaymentsAsync(reportRoute, "Pagos", [.. CfdiLoaded]);
        ChangeActualProcess(string.Empty);

        if (report.Exceptions.Count > 0)
        {
            ShowError("Error al generar el reporte: " + string.Join("\n", report.Exceptions));
            return;
        }

        // Opened only when no export errors were collected.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { UseShellExecute = true, FileName = reportRoute });
    }

    /// <summary>
    /// Builds the IVA report for the month of CurrentDate from three sources. The first is PUE
    /// income invoices dated in the month and without global information. The second is PUE global
    /// invoices whose global year and month match. The third is, for every related document of a
    /// payment dated in the month, a zeroed clone of the matching PPD invoice.
    /// </summary>
    [RelayCommand]
    private async Task GenerateIVAReportAsync()
    {
        if (SelectedUser is null || CfdiLoaded is null || CfdiLoaded.Count == 0)
        {
            ShowInfo("No hay CFDI cargados en memoria para generar el reporte de complementos de pagos.");
            return;
        }
        ChangeActualProcess("Generando reporte de IVA...");

        _cancellationTokenSource = new CancellationTokenSource();
        Progress<double> progress = new();
        progress.ProgressChanged += ChangeProgress;

        // MetodoPago is compared with the exact text shown, including case and accents.
        var ingresos = CfdiLoaded.Where(x => 
            string.Equals(x.Comprobante.TipoComprobante, "Ingreso", StringComparison.OrdinalIgnoreCase)
            && x.Comprobante.MetodoPago == "PUE Pago en una sola exhibición"
            && x.Comprobante.Fecha.Year == CurrentDate.Year
            && x.Comprobante.Fecha.Month == CurrentDate.Month
            && string.IsNullOrWhiteSpace(x.InformacionGlobal.Año)
            && string.IsNullOrWhiteSpace(x.InformacionGlobal.Meses)
            && string.IsNullOrWhiteSpace(x.InformacionGlobal.Periodicidad)
            && x.Estatus == "Vigente"
        ).ToList();

        // The month name comes from the month number through two maps: 3 gives "Mar", then
        // "Marzo", compared ignoring case with InformacionGlobal.Meses. The year is compared as
        // text, for example "2024".
        var globales = CfdiLoaded.Where(x =>
            string.Equals(x.Comprobante.TipoComprobante, "Ingreso", StringComparison.OrdinalIgnoreCase)
            && x.Comprobante.MetodoPago == "PUE Pago en una sola exhibición"
            && string.Equals(x.Receptor.RFC, "XAXX010101000", StringComparison.OrdinalIgnoreCase)
            && string.Equals(x.InformacionGlobal.Año, CurrentDate.Year.ToString(), StringComparison.OrdinalIgnoreCase)
            && string.Equals(x.InformacionGlobal.Meses, GetFullMonthName(GetMonthString(CurrentDate.Month)), StringComparison.OrdinalIgnoreCase)
            && x.Estatus == "Vigente"
        ).ToList();

        // PPD invoices have no date filter, so a payment in this month can match an invoice from
        // any month. A duplicate UUID, compared ignoring case, makes ToDictionary throw
        // ArgumentException.
        var facturas = CfdiLoaded.Where(x => 
            x.Comprobante.MetodoPago == "PPD Pago en parcialidades o diferido"
            && string.IsNullOrWhiteSpace(x.InformacionGlobal.Año)
            && string.IsNullOrWhiteSpace(x.InformacionGlobal.Meses)
            && string.IsNullOrWhiteSpace(x.InformacionGlobal.Periodicidad)
            && x.Estatus == "Vigente"
        )
        .ToDictionary(x => x.UUID, StringComparer.OrdinalIgnoreCase);

        // Flattens the complements of vigente payment CFDI and keeps those whose FechaPago falls
        // in the month.
        var pagos = CfdiLoaded
            .Where(x => string.Equals(x.Comprobante.TipoComprobante, "Pago", StringComparison.OrdinalIgnoreCase) && x.Estatus == "Vigente")
            .SelectMany(x => x.ComplementoPagos)
            .Where(x => x.FechaPago.Year == CurrentDate.Year && x.FechaPago.Month == CurrentDate.Month)
            .ToList();

        /* Generar los CFDI a base de los documentos relacionados */

        List<string> cfdiNotFoundMessages = [];
        List<Cfdi> facturasRelacionadas = [];

        // Each related document adds its own clone, so an invoice paid in two instalments in the
        // same month appears twice in the report.
        foreach (var pago in pagos)
        {
            foreach (var documentoRelacionado in pago.DocumentosRelacionados)
            {
                // Lookup ignores case in the UUID and returns null when no vigente PPD invoice has
                // that UUID.
                var facturaPpd = facturas.GetValueOrDefault(documentoRelacionado.IdDocumento); // Buscar en Dictionary para rendimiento

                if (facturaPpd is null)
                {
                    // Records the unmatched document with its series, folio, instalment number and
                    // amounts.
                    cfdiNotFoundMessages.Add(
                        $"Factura PPD no encontrada " +
                        $"UUID: {documentoRelacionado.IdDocumento}, " +
                        $"Serie: {documentoRelacionado.Serie}, " +
                        $"Folio: {documentoRelacionado.Folio}, " +
                        $"Num. Parcialidad: {documentoRelacionado.NumParcialidad}, " +
                        $"Importe Saldo Anterior: {documentoRelacionado.ImpSaldoAnt}, " +
                        $"Importe Pagado: {documentoRelacionado.ImpPagado}, " +
                        $"Importe Saldo Insoluto: {documentoRelacionado.ImpSaldoInsoluto}");

                    continue;
                }

                // DoctoRelacionado -> CFDI

                facturaPpd = facturaPpd.Clone();
                // The returned clone has Importe, Descuento, Subtotal and Total set to 0 before it
                // joins the report.
                facturaPpd.Comprobante.Importe = 0m;
                facturaPpd.Comprobante.Descuento = 0m;
                facturaPpd.Comprobante.Subtotal = 0m;
                facturaPpd.Comprobante.Total = 0m;

                facturasRelacionadas.Add(facturaPpd);
            }
        }

        // Lista de todos los CFDI para generar el reporte
        List<Cfdi> reportCfdis = [.. ingresos, .. globales, .. facturasRelacionadas];

        try
        {
            // The list is empty when the month has no matching income, global invoice or matched
            // payment document.
            if (reportCfdis is null || reportCfdis.Count == 0)
            {
                ShowInfo("No hay CFDI del periodo para reportar.");
                return;
            }

            ChangeActualProcess("Exportando a Excel...");

            string? reportRoute = PathPicker.ShowSaveFileDialog("Seleccione la ruta para guardar el reporte de Excel", "Libro de Excel (*.xlsx)|*.xlsx");
            if (string.IsNullOrEmpty(reportRoute))
                return;

            // Same settings as the status report; only the CFDI list differs.
            var reportSettings = new CfdiReportSettings
            {
                SelectedReportType = "Reporte de los CFDI con conversión a MXN",
                ReportRoute = reportRoute,
                NegativeEgress = false,
                MaximumDecimals = 6,
                RemoveEmptyColumns = true,
                FontName = "Aptos",
                FontSize = "9"
            };

            var progressReporter = new Progress<string>(p => ChangeActualProcess(p));
            CfdiReportService service = new();
            await service.ExportReportAsync(
                cfdis: reportCfdis,
                settings: reportSettings,
                progress: progressReporter
            );

            // Abrir el libro de Excel
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = reportRoute
            });

            ShowInfo(".");
        }
        catch (Exception ex)
        {
            ShowError("Error al generar el reporte: " + ex.Message);
        }
        finally
        {
            ChangeActualProcess(String.Empty);
            _cancellationTokenSource.Dispose();
            progress.ProgressChanged -= ChangeProgress;
        }
    }

    /// <summary>
    /// Maps every loaded CFDI to a ManagedJCfdi, upserts them, builds and upserts their relations,
    /// records the update time and reloads the panel. The relation step runs after the upsert and
    /// reads ManagedJCfdiId from the same objects that were passed to it.
    /// </summary>
    [RelayCommand]
    private async Task SaveCfdiInDatabaseAsync()
    {
        if (SelectedUser is null)
        {
            ShowInfo("Debe seleccionar un usuario.");
            return;
        }

        if (CfdiLoaded is null)
        {
            ShowInfo("Debe cargar CFDI para guardar su estatus.");
            return;
        }

        // An empty collection ends the command without a message.
        if (CfdiLoaded.Count == 0)
            return;

        _cancellationTokenSource = new CancellationTokenSource();
        Progress<double> progress = new();
        progress.ProgressChanged += ChangeProgress;

        try
        {
            // Concurrent bags, because the parallel bodies add from several threads; the order of
            // the items is not kept.
            ConcurrentBag<ManagedJCfdi> managedJCfdis = [];
            ConcurrentBag<RelacionCfdi> cfdiRelations = [];

            ChangeActualProcess("Preparando los CFDI...");
            // Up to 100 CFDI are mapped at once, and cancelling the token stops scheduling new
            // items.
            await Parallel.ForEachAsync(CfdiLoaded,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = 100,
                    CancellationToken = _cancellationTokenSource.Token
                },
                async (cfdi, token) =>
                {
                    // ER "E" when the issuer RFC equals the user's RFC and "R" otherwise, which is
                    // the split the card queries filter on.
                    bool isIssued = cfdi.Emisor.RFC == SelectedUser.RFC;
                    // Fecha keeps only the date part, and Estatus keeps the first character
                    // ("Vigente" gives "V"). ValidacionEFOS parses its first three characters as a
                    // short, so a shorter text or a non-numeric prefix throws, and that exception
                    // reaches the catch.
                    ManagedJCfdi managedCfdi = new()
                    {
                        UUID = cfdi.UUID,
                        ER = isIssued ? "E" : "R",
                        Fecha = new(cfdi.Comprobante.Fecha.Year, cfdi.Comprobante.Fecha.Month, cfdi.Comprobante.Fecha.Day),
                        Total = cfdi.Comprobante.Total,
                        Estatus = cfdi.Estatus.Substring(0, 1),
                        EsCancelable = GetEsCancelableAcronyms(cfdi.EsCancelable),
                        EstatusCancelacion = GetEstatusCancelacionAcronyms(cfdi.EstatusCancelacion),
                        ValidacionEFOS = short.Parse(cfdi.ValidacionEFOS.Substring(0, 3)),
                    };
                    managedJCfdis.Add(managedCfdi);
                });

            ChangeActualProcess("Guardando los CFDI en la base de datos...");
            // The upsert receives a snapshot array of the bag.
            await CfdiService.UpsertCfdisAsync(SelectedUser, [.. managedJCfdis], _cancellationTokenSource.Token, progress);

            ChangeActualProcess("Preparando las relaciones de los CFDI...");
            await Parallel.ForEachAsync(managedJCfdis,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = 100,
                    CancellationToken = _cancellationTokenSource.Token
                },
                async (managedCfdi, token) =>
                {
                    // Searches the loaded CFDI again by UUID, ignoring case; each item makes one
                    // linear scan.
                    var cfdiRelated = CfdiLoaded.FirstOrDefault(x => string.Equals(x.UUID, managedCfdi.UUID, StringComparison.OrdinalIgnoreCase));

                    if (cfdiRelated is null)
                        return;

                    // One relation per related UUID. TipoRelacion is the first two characters of
                    // the group's relation text, shared by every UUID in the group.
                    foreach (var cfdiRelacionado in cfdiRelated.CfdiRelacionados)
                    {
                        RelacionCfdi relation = new()
                        {
                            ManagedJCfdiId = managedCfdi.ManagedJCfdiId,
                            TipoRelacion = cfdiRelated.CfdiRelacionados.TipoRelacion.Substring(0, 2),
                            UuidRelacionado = cfdiRelacionado.UUID
                        };
                        cfdiRelations.Add(relation);
                    }
                });

            ChangeActualProcess("Guardando las relaciones de los CFDI en la base de datos...");
            // Relations are saved only after the CFDI upsert has completed.
            await CfdiService.UpsertCfdiRelationsAsync(SelectedUser, [.. cfdiRelations], _cancellationTokenSource.Token, progress);

            // Local time; the same value is shown and stored.
            DateTime lastUpdate = DateTime.Now;
            LastUpdate = lastUpdate.ToString();
            await CfdiService.SetLastCfdiUpdate(SelectedUser, lastUpdate);

            // Reloads the periods so newly saved months appear. This also zeroes the cards and
            // reselects the newest year and its latest month.
            await LoadIssuedAsync();

            ChangeActualProcess(String.Empty);
            ShowSuccess("Datos de CFDI guardados correctamente.");
        }
        catch (Exception ex)
        {
            ShowError("Error al guardar los CFDI: " + ex.Message);
        }
        finally
        {
            ChangeActualProcess(String.Empty);
            _cancellationTokenSource.Dispose();
            progress.ProgressChanged -= ChangeProgress;
        }
    }

    /// <summary>
    /// Maps the cancellable text to its code; any other text gives an empty string.
    /// </summary>
    private static string GetEsCancelableAcronyms(string esCancelable) => esCancelable switch
    {
        "Cancelable con aceptación" => "CCA",
        "No cancelable" => "NC",
        "Cancelable sin aceptación" => "CSA",
        _ => string.Empty
    };

    /// <summary>
    /// The last case matches only text whose words are separated by non-breaking spaces; the same
    /// words with ordinary spaces give the empty default.
    /// </summary>
    private static string GetEstatusCancelacionAcronyms(string estatusCancelacion) => estatusCancelacion switch
    {
        "En proceso" => "EP",
        "Plazo vencido" => "PV",
        "Solicitud rechazada" => "SR",
        "Cancelado sin aceptación" => "CSA",
        "Cancelado\u00A0con\u00A0aceptación" => "CCA",
        _ => string.Empty
    };

    /// <summary>
    /// Posts the assignment to the UI dispatcher without awaiting it, so it can be called from
    /// worker threads and progress callbacks.
    /// </summary>
    private void ChangeActualProcess(string actualProcess)
    {
        System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
        {
            ActualProcess = actualProcess;
        });
    }

    /// <summary>
    /// Handler for the Progress&lt;double&gt; reporters; the value comes from the reader, the
    /// status check or the upserts, and it is set on the UI dispatcher.
    /// </summary>
    private void ChangeProgress(object? sender, double e)
    {
        System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
        {
            Progress = e;
        });
    }
}
#pragma warning restore MVVMTK0045 // Using [ObservableProperty] on fields is not AOT compatible for WinRT
