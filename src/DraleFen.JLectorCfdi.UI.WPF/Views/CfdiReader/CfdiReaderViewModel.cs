/*
 * A WPF view model that turns a folder of CFDI XML files into an Excel report. On load it fills
 * its bound options from stored configuration. The folder picker checks the folder, then derives a
 * default report path next to it or in a configured reports folder. Generating a report runs these
 * steps in order: validate the input, check the license, read the XML, check that at least one RFC
 * is authorized, optionally query status, export the workbook and open it. Work that runs off the
 * UI thread reaches the bound properties through Dispatcher.InvokeAsync.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.Application.Services.Reports;
using DraleFen.JLectorCfdi.CfdiStatus;
using DraleFen.JLectorCfdi.Models;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;
using static DraleFen.LectorCfdi.UI.WPF.App;
using Microsoft.Extensions.DependencyInjection;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiReader;

partial class CfdiReaderViewModel : ViewModelBase
{
	/// <summary>
	/// Derived full report paths longer than this are shortened with FixPathTooLong in
	/// SelectXmlRouteAsync.
	/// </summary>
	private const int _maximumExcelFilenameLength = 219;

	/// <summary>
	/// Resolved from the application's service container when the view model is constructed, not
	/// passed in.
	/// </summary>
	private readonly ILicenseGateService _licenseGate =
		AppHost.Services.GetRequiredService<ILicenseGateService>();

	/// <summary>
	/// Set false at the start of GenerateReportAsync and set back to true on each of its exits.
	/// </summary>
	[ObservableProperty]
	private bool _canUse;

	[ObservableProperty]
	private bool _searchXmlInSubFolders;

	[ObservableProperty]
	private bool _convertConceptsToUpperCase;

	[ObservableProperty]
	private bool _removeEmptyColumns;

	[ObservableProperty]
	private bool _checkStatus;

	[ObservableProperty]
	private bool _negativeEgress;

	[ObservableProperty]
	private string _fontName = "";

	[ObservableProperty]
	private string _fontSize = "";

	/// <summary>
	/// Raw text from the view; ConfigurationValidation parses it into MaximumDecimals before any
	/// report work starts.
	/// </summary>
	[ObservableProperty]
	private string _decimals = "";

	[ObservableProperty]
	private int _maximumDecimals;

	/// <summary>
	/// Status text, written only through ChangeActualProcess so the assignment happens on the UI
	/// thread.
	/// </summary>
	[ObservableProperty]
	private string _actualProcess = string.Empty;

	[ObservableProperty]
	private double _progress;

	/// <summary>
	/// Filled by SelectXmlRouteAsync or SelectReportRoute; ConfigurationValidation rejects it
	/// unless it ends exactly in ".xlsx".
	/// </summary>
	[ObservableProperty]
	private string _reportRoute = string.Empty;

	[ObservableProperty]
	private string _xmlRoute = string.Empty;

	[ObservableProperty]
	private ObservableCollection<string> _reportType = [];

	/// <summary>
	/// Starts as the same text as the first entry FillReportTypes adds, and is passed unchanged
	/// into CfdiReportSettings.
	/// </summary>
	[ObservableProperty]
	private string _selectedReportType =
		"Reporte estándar de los CFDI dentro de la carpeta seleccionada";

	public CfdiReaderViewModel()
	{
		CanUse = true;
		FillReportTypes();
	}

	public override async Task OnLoadAsync()
	{
		await RetrieveSettingsAsync();
	}

	public override Task OnUnloadAsync()
	{
		return Task.CompletedTask;
	}

	[RelayCommand]
	private async Task SelectXmlRouteAsync()
	{
		string path = string.Empty;

		// When AutoManageCfdi is "True", the dialog opens at CfdiManagePath, and cancelling it
		// ends the command without a second, plain dialog.
		ConfigurationOption configuration =
			await ConfigurationService.RetrieveConfigurationAsync("AutoManageCfdi");

		if (configuration is not null && configuration.Value == "True")
		{
			ConfigurationOption route =
				await ConfigurationService.RetrieveConfigurationAsync("CfdiManagePath");

			path = PathPicker.ShowSelectFolderDialog("Seleccione la carpeta con XML", route.Value);

			if (string.IsNullOrEmpty(path))
			{
				return;
			}
		}

		// Reached with an empty path only when auto-management is off or has no stored option.
		if (string.IsNullOrEmpty(path))
		{
			path = PathPicker.ShowSelectFolderDialog("Seleccione la carpeta con XML");
		}

		if (string.IsNullOrEmpty(path))
		{
			return;
		}

		// Assigned before the existence and XML checks, so a rejected folder still stays in
		// XmlRoute; ConfigurationValidation checks it again.
		XmlRoute = path;

		DirectoryInfo directoryInfo = new(XmlRoute);

		if (!directoryInfo.Exists)
		{
			ShowWarning("El directorio no existe.");
			return;
		}

		FileInfo[] files;

		if (SearchXmlInSubFolders)
		{
			files = directoryInfo.GetFiles("*.xml", SearchOption.AllDirectories);
		}
		else
		{
			files = directoryInfo.GetFiles("*.xml");
		}

		// The "*.xml" search pattern can also match longer extensions that begin with ".xml", so
		// the extension is compared exactly here, ignoring case.
		if (files.FirstOrDefault(fileInfo =>
			string.Equals(fileInfo.Extension, ".xml", StringComparison.OrdinalIgnoreCase)) is null)
		{
			ShowWarning("El directorio no contiene archivos XML. Intente seleccionar una carpeta con XML de CFDI.");
			return;
		}

		try
		{
			// Example: the folder C:\Cfdi\Enero gives "C:\Cfdi\Enero  -  Cfdi.xlsx", unless a
			// reports path is configured.
			ReportRoute = await GetReportPathAsync(directoryInfo);

			// GetFullPath can throw PathTooLongException, which is handled by the catch below.
			string fullReportPath = Path.GetFullPath(ReportRoute);

			if (fullReportPath.Length > _maximumExcelFilenameLength)
			{
				ReportRoute = FixPathTooLong(fullReportPath);
			}
		}
		catch (PathTooLongException)
		{
			ShowWarning("La ruta del reporte es demasiado larga. Por favor elija otro directorio, o un nombre más corto.");
			ReportRoute = FixPathTooLong(ReportRoute);
		}
	}

	[RelayCommand]
	private void SelectReportRoute()
	{
		// An empty result means the dialog was cancelled, and the current ReportRoute is kept.
		string reportRoute = PathPicker.ShowSaveFileDialog(
			"Seleccione la ruta para guardar el reporte de Excel",
			"Libro de Excel (*.xlsx)|*.xlsx");

		if (string.IsNullOrEmpty(reportRoute))
			return;

		ReportRoute = reportRoute;

		try
		{
			// The extension is compared case-sensitively, so ".XLSX" is rejected here and in
			// ConfigurationValidation.
			if (string.IsNullOrEmpty(ReportRoute) || !Path.HasExtension(ReportRoute) || Path.GetExtension(ReportRoute) != ".xlsx")
			{
				ShowWarning("Debe indicar la ruta completa del reporte de excel con la extensión \".xlsx\"");
				return;
			}

			// The result is discarded; the call only makes an overlong path raise
			// PathTooLongException.
			Path.GetFullPath(ReportRoute);
		}
		catch (PathTooLongException)
		{
			ShowWarning("La ruta del reporte es demasiado larga. Por favor elija otro directorio, o un nombre más corto.");
		}
	}

	[RelayCommand]
	private async Task SaveSettings()
	{
		// Booleans are saved as "True"/"False" through ToString, which matches the "True"
		// comparisons in RetrieveSettingsAsync; font values are trimmed, but Decimals is not.
		await ConfigurationService.SaveOrUpdateConfigurationAsync("SearchXmlInSubFolders", SearchXmlInSubFolders.ToString());
		await ConfigurationService.SaveOrUpdateConfigurationAsync("ConvertConceptsToUpperCase", ConvertConceptsToUpperCase.ToString());
		await ConfigurationService.SaveOrUpdateConfigurationAsync("RemoveEmptyColumns", RemoveEmptyColumns.ToString());
		await ConfigurationService.SaveOrUpdateConfigurationAsync("CheckStatus", CheckStatus.ToString());
		await ConfigurationService.SaveOrUpdateConfigurationAsync("NegativeEgress", NegativeEgress.ToString());
		await ConfigurationService.SaveOrUpdateConfigurationAsync("Decimals", Decimals);
		await ConfigurationService.SaveOrUpdateConfigurationAsync("FontName", FontName.Trim());
		await ConfigurationService.SaveOrUpdateConfigurationAsync("FontSize", FontSize.Trim());

		ShowSuccess("Configuración Guardada Correctamente");
	}

	[RelayCommand]
	private async Task GenerateReportAsync()
	{
		CanUse = false;

		// This check runs before the try block, so the finally does not run here, and CanUse is
		// restored by hand.
		if (!await ConfigurationValidation())
		{
			CanUse = true;
			return;
		}

		var progress = new Progress<double>();
		// Detached in the finally block so repeated runs do not stack handlers on reused state.
		progress.ProgressChanged += ChangeProgress;

		try
		{
			// ===== COMPUERTA DE LICENCIA =====
			LicenseStatus status = await _licenseGate.GetCurrentStatusAsync();
			// The status is read once and reused at the end for the expiry notice.
			if (!status.IsValid)
			{
				await System.Windows.Application.Current!.Dispatcher.InvokeAsync(() =>
					ShowError(status.Message ?? "La licencia está caducada o no es válida.")
				);
				return;
			}

			// Leemos los XML y verificamos que al menos un RFC del lote (emisor o receptor)
			// esté autorizado bajo la licencia actual.
			List<Cfdi> cfdis = await LeerXmlAsync(XmlRoute, progress).ConfigureAwait(false);

			// After the ConfigureAwait(false) read above, this code may run on a pool thread,
			// which is why every UI message goes through the dispatcher. Blank RFCs are dropped
			// and duplicates are merged ignoring case. Each RFC is checked in turn until one is
			// authorized, and a batch with no RFCs fails the check.
			IEnumerable<string> rfcsEnLote = cfdis
				.SelectMany(c => new[] { c.Emisor.RFC, c.Receptor.RFC })
				.Where(rfc => !string.IsNullOrWhiteSpace(rfc))
				.Distinct(StringComparer.OrdinalIgnoreCase);

			bool rfcAutorizado = false;

			foreach (string rfc in rfcsEnLote)
			{
				if (await _licenseGate.IsRfcAuthorizedAsync(rfc))
				{
					rfcAutorizado = true;
					break;
				}
			}

			if (!rfcAutorizado)
			{
				await System.Windows.Application.Current!.Dispatcher.InvokeAsync(() =>
					ShowError("Ninguno de los RFC en estos CFDI está autorizado bajo su licencia actual.")
				);
				return;
			}

			// Runs only when the option is set, and reports through the same Progress<double> used
			// while reading.
			if (CheckStatus)
			{
				await ConsultarEstatusAsync(cfdis, progress).ConfigureAwait(false);
			}

			var reportSettings = new CfdiReportSettings
			{
				SelectedReportType = SelectedReportType,
				ReportRoute = ReportRoute,
				NegativeEgress = NegativeEgress,
				MaximumDecimals = MaximumDecimals,
				RemoveEmptyColumns = RemoveEmptyColumns,
				FontName = FontName,
				FontSize = FontSize,
			};

			// ChangeActualProcess dispatches to the UI itself, so it does not matter which context
			// this Progress captures.
			var progreso = new Progress<string>(ChangeActualProcess);

			var reportService = new CfdiReportService();
			await reportService.ExportReportAsync(cfdis, reportSettings, progreso).ConfigureAwait(false);

			// UseShellExecute opens the .xlsx with whatever application the system associates with
			// it.
			ProcessStartInfo startInfo = new()
			{
				UseShellExecute = true,
				FileName = ReportRoute,
			};

			Process.Start(startInfo);

			// Aviso previo de vencimiento cuando quedan <= 7 días
			await System.Windows.Application.Current!.Dispatcher.InvokeAsync(() =>
			{
				// Example: DaysRemaining of 5 shows the trial or license notice; 8 shows nothing.
				if (status.DaysRemaining <= 7)
				{
					ShowInfo(status.IsTrial
						? $"{status.DaysRemaining} día(s) restante(s) de prueba gratuita."
						: $"{status.DaysRemaining} día(s) restante(s) de licencia.");
				}
			});
		}
		catch (NotSupportedException ex)
		{
			// A NotSupportedException is shown as information, not as an error.
			await System.Windows.Application.Current!.Dispatcher.InvokeAsync(() =>
			{
				ShowInfo(ex.Message);
			});
		}
		catch (OperationCanceledException)
		{
			// A cancellation and a timeout both show the same message.
			await System.Windows.Application.Current!.Dispatcher.InvokeAsync(() =>
			{
				ShowError("El tiempo de espera...");
			});
		}
		catch (TimeoutException)
		{
			await System.Windows.Application.Current!.Dispatcher.InvokeAsync(() =>
			{
				ShowError("El tiempo de espera...");
			});
		}
		catch (Exception ex)
		{
			await System.Windows.Application.Current!.Dispatcher.InvokeAsync(() =>
			{
				ShowError(ex.Message);
			});
		}
		finally
		{
			// Runs on every exit inside the try block, including the license and RFC early
			// returns: it clears the status text, detaches the handler and re-enables the view.
			ChangeActualProcess(string.Empty);
			progress.ProgressChanged -= ChangeProgress;
			CanUse = true;
		}
	}

	/// <summary>
	/// Sets the status text, then checks the whole collection with a local token source that is
	/// disposed when the call returns.
	/// </summary>
	private async Task ConsultarEstatusAsync(List<Cfdi> cfdis, Progress<double> progress)
	{
		ChangeActualProcess("Consultando el estatus de los CFDI...");

		using var tokenSource = new CancellationTokenSource();

		await ConsultorEstatus.CheckCollectionStatusAsync(
			cfdis,
			tokenSource.Token,
			progress).ConfigureAwait(false);
	}

	/// <summary>
	/// Moves the file up one directory level. Example: C:\A\B\C\r.xlsx becomes C:\A\B\r.xlsx. If
	/// that still throws PathTooLongException, it recurses on the file's directory and then appends
	/// the file name again. An empty input returns empty.
	/// </summary>
	private string FixPathTooLong(string rutaReporte)
	{
		if (string.IsNullOrEmpty(rutaReporte))
		{
			return string.Empty;
		}

		string filename = Path.GetFileName(rutaReporte);

		try
		{
			rutaReporte = Path.Combine(
				Directory.GetParent(
					Directory.GetParent(rutaReporte)
					.FullName)
				.FullName,
				filename);

			return rutaReporte;
		}
		catch (PathTooLongException)
		{
			rutaReporte = Path.Combine(FixPathTooLong(Directory.GetParent(rutaReporte).FullName), filename);
		}

		return rutaReporte;
	}

	private async Task<bool> ConfigurationValidation()
	{
		// Accepts only whole numbers from 0 to 6; "abc", "-1" and "7" all show the warning.
		if (!int.TryParse(Decimals, out int maximumDecimals) || (maximumDecimals < 0) || (maximumDecimals > 6))
		{
			ShowWarning("Por favor ingrese un número entero para los decimales. Mínimo 0 y máximo 6");
			return false;
		}

		// Stored here because LeerXmlAsync and the report settings both read MaximumDecimals, so
		// this validation must come before them.
		MaximumDecimals = maximumDecimals;

		if (string.IsNullOrEmpty(XmlRoute) || !Directory.Exists(XmlRoute))
		{
			ShowWarning("Por favor indique una carpeta válida con XML de CFDI.");
			return false;
		}

		if (string.IsNullOrEmpty(ReportRoute) || !Path.HasExtension(ReportRoute) || Path.GetExtension(ReportRoute) != ".xlsx")
		{
			ShowWarning("Debe indicar la ruta completa del reporte de excel con la extensión \".xlsx\"");
			return false;
		}

		return true;
	}

	private async Task<List<Cfdi>> LeerXmlAsync(string? folderPath, Progress<double> progress)
	{
		// The reader takes the current subfolder and upper-case options at the moment it is built.
		var reader = new StandardCfdiReader(6)
		{
			SearchXmlInSubFolders = SearchXmlInSubFolders,
			ConvertConceptsToUpperCase = ConvertConceptsToUpperCase,
		};

		ChangeActualProcess("Leyendo XML...");

		using var tokenSource = new CancellationTokenSource();

		// RoundDecimals is chained before the read so the chosen precision applies while the files
		// are read.
		return await reader
			.RoundDecimals(MaximumDecimals)
			.ReadFromFolderAsync(folderPath, tokenSource.Token, progress)
			.ConfigureAwait(false);
	}

	/// <summary>
	/// A drive root has no parent folder, so it gets a fixed "Reporte.xlsx". Otherwise the file is
	/// named "folder  -  parent.xlsx" and placed in ReportsPath when AutoManageCfdi is "True" and
	/// that path is non-empty, or else in the folder's parent.
	/// </summary>
	private static async Task<string> GetReportPathAsync(DirectoryInfo directoryInfo)
	{
		// La raíz de una unidad no tiene carpeta superior: el reporte se guarda en ella.
		if (directoryInfo.Parent is null)
			return Path.Combine(directoryInfo.FullName, "Reporte.xlsx");

		ConfigurationOption autoManageCfdi =
			await ConfigurationService.RetrieveConfigurationAsync("AutoManageCfdi");

		if (autoManageCfdi is not null && autoManageCfdi.Value == "True")
		{
			ConfigurationOption reportRoute =
				await ConfigurationService.RetrieveConfigurationAsync("ReportsPath");

			if (!string.IsNullOrEmpty(reportRoute.Value))
			{
				return
$"{reportRoute.Value}\\{directoryInfo.Name}  -  {directoryInfo.Parent!.Name}.xlsx";
			}
		}

		return
$"{directoryInfo.Parent!.FullName}\\{directoryInfo.Name}  -  {directoryInfo.Parent.Name}.xlsx";
	}

	public async Task RetrieveSettingsAsync()
	{
		// All eight lookups start together and are awaited with WhenAll, so reading Result
		// afterwards does not block.
		Task<ConfigurationOption> searchXmlInSubFoldersTask =
			ConfigurationService.RetrieveConfigurationAsync("SearchXmlInSubFolders");

		Task<ConfigurationOption> convertConceptsToUpperCaseTask =
			ConfigurationService.RetrieveConfigurationAsync("ConvertConceptsToUpperCase");

		Task<ConfigurationOption> removeEmptyColumnsTask =
			ConfigurationService.RetrieveConfigurationAsync("RemoveEmptyColumns");

		Task<ConfigurationOption> checkStatusTask =
			ConfigurationService.RetrieveConfigurationAsync("CheckStatus");

		Task<ConfigurationOption> negativeEgressTask =
			ConfigurationService.RetrieveConfigurationAsync("NegativeEgress");

		Task<ConfigurationOption> decimalsTask =
			ConfigurationService.RetrieveConfigurationAsync("Decimals");

		Task<ConfigurationOption> fontTask =
			ConfigurationService.RetrieveConfigurationAsync("FontName");

		Task<ConfigurationOption> sizeTask =
			ConfigurationService.RetrieveConfigurationAsync("FontSize");

		await Task.WhenAll(
			searchXmlInSubFoldersTask,
			convertConceptsToUpperCaseTask,
			removeEmptyColumnsTask,
			checkStatusTask,
			negativeEgressTask,
			decimalsTask,
			fontTask,
			sizeTask);

		// Any stored value other than exactly "True" leaves the option false.
		SearchXmlInSubFolders = searchXmlInSubFoldersTask.Result.Value == "True";
		ConvertConceptsToUpperCase = convertConceptsToUpperCaseTask.Result.Value == "True";
		RemoveEmptyColumns = removeEmptyColumnsTask.Result.Value == "True";
		CheckStatus = checkStatusTask.Result.Value == "True";
		NegativeEgress = negativeEgressTask.Result.Value == "True";
		Decimals = decimalsTask.Result.Value;
		FontName = fontTask.Result.Value;
		FontSize = sizeTask.Result.Value;

		// Empty stored font values fall back to Arial, size 8.
		if (string.IsNullOrEmpty(FontName))
		{
			FontName = "Arial";
		}

		if (string.IsNullOrEmpty(FontSize))
		{
			FontSize = "8";
		}
	}

	private void ChangeActualProcess(string actualProcess)
	{
		// Not awaited: callers on pool threads continue at once, and the text updates later on the
		// UI thread.
		System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
		{
			ActualProcess = actualProcess;
		});
	}

	private void ChangeProgress(object? sender, double e)
	{
		// Handler for the Progress<double> events; like ChangeActualProcess, it queues the
		// assignment on the UI thread without waiting.
		System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
		{
			Progress = e;
		});
	}

	private void FillReportTypes()
	{
		// Clearing first keeps the list at these three entries even if the method is called again.
		ReportType.Clear();
		ReportType.Add("Reporte estándar de los CFDI dentro de la carpeta seleccionada");
		ReportType.Add("Reporte de los CFDI con conversión a MXN");
		ReportType.Add("Reporte de los conceptos de los CFDI");
	}
}
