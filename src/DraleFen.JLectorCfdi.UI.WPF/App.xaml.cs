/*
 * Builds a generic host that registers the app's services and view models. On startup it starts
 * the host, applies a custom culture and keeps the main window minimized and off the taskbar.
 * While the window is hidden it installs Chromium for Playwright if missing, starts the license
 * trial, and creates or migrates two databases, seeding default settings. It then maximizes and
 * shows the window and checks for updates. Any exception from that sequence shows an error and
 * shuts the app down, except database errors, which are reported and then ignored.
 */
using DraleFen.JLectorCfdi.Domain;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF;
using DraleFen.JLectorCfdi.UI.WPF.Navigation;
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using DraleFen.JLectorCfdi.UI.WPF.Services.Storage;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.Browser;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiReader;
using DraleFen.JLectorCfdi.UI.WPF.Views.Configuration;
using DraleFen.JLectorCfdi.UI.WPF.Views.ControlPanel;
using DraleFen.JLectorCfdi.UI.WPF.Views.About;
using DraleFen.JLectorCfdi.UI.WPF.Views.Manual;
using DraleFen.JLectorCfdi.UI.WPF.Views.OpinionDeCumplimiento;
using DraleFen.JLectorCfdi.UI.WPF.Views.PDF;
using DraleFen.JLectorCfdi.UI.WPF.Views.Users;
using DraleFen.JDescarga.Infrastructure.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Playwright;
using System.Windows;
using System.IO;
using DraleFen.JLectorCfdi.UI.WPF.AutoUpdate;
using DraleFen.JLectorCfdi.UI.WPF.Services.Licenses;
using DraleFen.JLectorCfdi.UI.WPF.Services.Network;

namespace DraleFen.LectorCfdi.UI.WPF
{
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Set once in the constructor; OnStartup and OnExit dereference it with ! on the
		/// assumption that the constructor has already run.
		/// </summary>
		public static IHost? AppHost { get; private set; }

		public App()
		{
			// The host is built here so the container exists before OnStartup resolves MainWindow
			// from it.
			AppHost = Host.CreateDefaultBuilder()
				.ConfigureServices((hostContext, services) =>
				{
					// Registrar HttpClient como Singleton, reutilizando HttpClientFactory.
					services.AddSingleton(_ => HttpClientFactory.Instance);

					// Registrar servicios de la aplicación
					services.AddSingleton<TokenStorageService>();
					services.AddSingleton<HardwareIdService>();
					services.AddSingleton<ILicenseService, LicenseService>();
					services.AddSingleton<ILicenseApiService, LicenseApiService>();
					services.AddSingleton<ILicenseGateService, LicenseGateService>();

					// Singletons give one MainWindow, one MainWindowViewModel and one
					// ViewModelLocator for the whole host lifetime.
					services.AddSingleton<MainWindow>();
					services.AddSingleton<MainWindowViewModel>();
					services.AddSingleton<ViewModelLocator>();

					services.AddSingleton<IDialogService, DialogService>();

					// Transient registrations hand out a new view model on every resolution, so no
					// state is shared between separate resolutions.
					services.AddTransient<UsersViewModel>();
					services.AddTransient<PlaywrightCfdiDownloaderViewModel>();
					services.AddTransient<CfdiDownloaderViewModel>();
					services.AddTransient<DownloadSchedulesViewModel>();
					services.AddTransient<ScheduleDownloadsViewModel>();
					services.AddTransient<XmlExtractionViewModel>();
					services.AddTransient<PfxCreationViewModel>();
					services.AddTransient<CfdiReaderViewModel>();
					services.AddTransient<PdfViewModel>();
					services.AddTransient<DownloadOpinionCumplimientoViewModel>();
					services.AddTransient<ManualViewModel>();
					services.AddTransient<ConfigurationViewModel>();
					services.AddTransient<AboutViewModel>();
					services.AddTransient<ControlPanelViewModel>();
				}).Build();
		}

		protected override async void OnStartup(StartupEventArgs e)
		{
			await AppHost!.StartAsync();

			DraleFen.JLectorCfdi.UI.WPF.Helpers.CultureHelper.SetCustomCultureInfo();

			try
			{
				var startupForm = AppHost.Services.GetRequiredService<MainWindow>();
				// The window is resolved now but stays minimized and off the taskbar until the
				// setup steps below finish; Show is only called afterwards.
				startupForm.ShowInTaskbar = false;
				startupForm.WindowState = WindowState.Minimized;
				// This may open its own progress window. An install failure surfaces here and
				// lands in the catch below.
				await EnsurePlaywrightDependenciesAsync();

				// Iniciar la licencia de prueba de la aplicación
				var licenseGate = AppHost.Services.GetRequiredService<ILicenseGateService>();
				await licenseGate.EnsureTrialStartedAsync();
				
				// Database errors are caught inside this call, so they never reach the catch below
				// and startup continues.
				await LoadInitialDatabaseConfiguration();

				startupForm.WindowState = WindowState.Maximized;
				startupForm.ShowInTaskbar = true;
				startupForm.Show();

				// This runs only after the window is visible. An exception from it still shuts the
				// app down through the catch.
				await AutoUpdateService.CheckForUpdatesOnStartupAsync();
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Error crítico durante la inicialización: {ex.Message}\n\nLa aplicación se cerrará.", 
					"Error de Inicialización", 
					MessageBoxButton.OK, 
					MessageBoxImage.Error);
				
				Current.Shutdown();
			}
			
			// This runs whether setup succeeded or Shutdown was requested.
			base.OnStartup(e);
		}

		protected override async void OnExit(ExitEventArgs e)
		{
			await AppHost!.StopAsync();
			base.OnExit(e);
		}

		private static async Task EnsurePlaywrightDependenciesAsync()
		{
			// The variable is set before any Playwright call, so both the install and later
			// browser launches use this folder under the app directory.
			var browsersPath = Path.Combine(AppContext.BaseDirectory, "PlaywrightDependencies");
			Environment.SetEnvironmentVariable("PLAYWRIGHT_BROWSERS_PATH", browsersPath);

			// If the browser is already present, no setup window appears.
			if (IsChromiumInstalled(browsersPath))
				return;

			// Created on the UI thread before the background task starts, so the task must close
			// it through its Dispatcher.
			var setupWindow = new SetupProgressWindow();

			var installTask = Task.Run(() =>
			{
				try
				{
					// Runs the Playwright CLI install on a thread-pool thread so the UI stays
					// responsive. A nonzero exit code becomes a PlaywrightException.
					var exitCode = Microsoft.Playwright.Program.Main(["install", "chromium"]);
					if (exitCode != 0)
						throw new PlaywrightException($"La instalación de Chromium falló con código: {exitCode}.");
				}
				finally
				{
					// The finally block closes the progress window whether the install succeeds or
					// throws.
					setupWindow.Dispatcher.Invoke(() => setupWindow.Close());
				}
			});

			setupWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			setupWindow.Show();

			// Awaiting rethrows any install failure to OnStartup.
			await installTask;
		}

		/// <summary>
		/// Only the first folder matching chromium-* is checked. For example,
		/// PlaywrightDependencies/chromium-NNNN/chrome-win/chrome.exe existing returns true.
		/// </summary>
		private static bool IsChromiumInstalled(string browsersPath)
		{
			if (!Directory.Exists(browsersPath)) return false;
			var chromiumDir = Directory.GetDirectories(browsersPath, "chromium-*").FirstOrDefault();
			if (chromiumDir is null) return false;
			return File.Exists(Path.Combine(chromiumDir, "chrome-win", "chrome.exe"));
		}

		private static bool IsFirefoxInstalled(string browsersPath)
		{
			if (!Directory.Exists(browsersPath)) return false;
			var firefoxDir = Directory.GetDirectories(browsersPath, "firefox-*").FirstOrDefault();
			if (firefoxDir is null) return false;
			return File.Exists(Path.Combine(firefoxDir, "firefox", "firefox.exe"));
		}

		private static async Task LoadInitialDatabaseConfiguration()
		{
			try
			{
				using var context = new JLectorCfdiContext();

				// If no connection can be made, MigrateAsync creates the database and applies all
				// migrations. The next call then applies any still pending on an existing
				// database.
				if (!await context.Database.CanConnectAsync())
					await context.Database.MigrateAsync();
				
				await MigrateIfPendingMigrations(context);

				// Seeding runs after migration so the ConfigurationOptions table already exists.
				await DatabaseSeedAsync(context);
				
				// The second database gets the same connect, migrate and pending-migration
				// sequence.
				using var cfdiContext = new CfdiDatabaseContext();
				
				if (!await cfdiContext.Database.CanConnectAsync())
					await cfdiContext.Database.MigrateAsync();
								
				if ((await cfdiContext.Database.GetPendingMigrationsAsync()).Any())
					await cfdiContext.Database.MigrateAsync();
			}
			catch (Exception ex)
			{
				// The error is shown but not rethrown, so startup proceeds to show the window.
				MessageBox.Show("Error al inicializar la base de datos: " + ex.Message);
			}
		}

		private static async Task DatabaseSeedAsync(JLectorCfdiContext context)
		{
			// Defaults are written only when the table is empty. A single existing row skips all
			// eight, so individual missing options are not backfilled.
			if (await context.ConfigurationOptions.AnyAsync())
				return;

			await AddDefaultConfiguration(context);
		}

		private static async Task MigrateIfPendingMigrations(JLectorCfdiContext context)
		{
			var pendingMigrations = (await context.Database.GetPendingMigrationsAsync()).ToList();
			
			if (pendingMigrations.Any())
				await context.Database.MigrateAsync();
		}

		private static async Task AddDefaultConfiguration(JLectorCfdiContext context)
		{
			// Values are stored as strings, with booleans written as "True" or "False".
			await context.ConfigurationOptions.AddRangeAsync(
				new ConfigurationOption { ConfigurationName = "RemoveEmptyColumns",           Value = "True" },
				new ConfigurationOption { ConfigurationName = "CheckStatus",                  Value = "True" },
				new ConfigurationOption { ConfigurationName = "Decimals",                     Value = "6" },
				new ConfigurationOption { ConfigurationName = "FontName",                     Value = "Calibri" },
				new ConfigurationOption { ConfigurationName = "FontSize",                     Value = "9" },
				new ConfigurationOption { ConfigurationName = "DownloadCanceledXml",          Value = "True" },
				new ConfigurationOption { ConfigurationName = "HeadlessBrowser",              Value = "True" },
				new ConfigurationOption { ConfigurationName = "DownloadXmlAlreadyDownloaded", Value = "False" }
			);

			// One SaveChangesAsync call writes all eight rows together.
			await context.SaveChangesAsync();
		}
	}
}
