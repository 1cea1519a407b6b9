/*
 * Checks a remote update feed when the app starts and reports the result through the app's own
 * dialogs. CheckForUpdatesOnStartupAsync sets the updater's static options, subscribes the handler
 * and starts the check. The library then raises the event, and the handler shows one of three
 * dialogs: a connection error, a mandatory prompt or an optional prompt. Declining a mandatory
 * update closes the app, and so does a download that DownloadUpdate reports as successful.
 */
using AutoUpdaterDotNET;
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;

namespace DraleFen.JLectorCfdi.UI.WPF.AutoUpdate;

internal static class AutoUpdateService
{
	private const string _xmlUrl = "https://updates.example/JCFDI-Software/update.xml";

	public static async Task CheckForUpdatesOnStartupAsync()
	{
		// Together with the next line, any remind-later delay the library applies is one day.
		AutoUpdater.RemindLaterTimeSpan = RemindLaterFormat.Days;
		AutoUpdater.RemindLaterAt = 1;
		AutoUpdater.RunUpdateAsAdmin = false;

		// Forzar la instalación en la carpeta actual de la app (para evitar el acceso denegado en Program Files)
		string appBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

		// If the base directory is blank, the library keeps its default installation path.
		if (!string.IsNullOrWhiteSpace(appBaseDirectory))
		{
			AutoUpdater.InstallationPath = appBaseDirectory;
		}

		// The event is static, so each call of this method adds one more handler run per check.
		// Because a handler is attached, the library skips its own update dialogs and leaves the
		// user interface to the handler.
		AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
		AutoUpdater.Start(_xmlUrl);
	}

	/// <summary>
	/// Runs after the library finishes the check. The args carry either an Error or the installed
	/// and available version data.
	/// </summary>
	private static async void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
	{
		if (args is null)
		{
			return;
		}

		// Instanciar el servicio de diálogos para tu pantalla moderna
		IDialogService dialogService = new DialogService();

		// 1. ERROR DE CONEXIÓN / SERVIDOR
		if (args.Error is not null)
		{
			// A WebException gets a fixed connectivity message. Any other error shows its own
			// Message text.
			string errorMessage = args.Error is System.Net.WebException
				? "Hubo un problema al conectar con el servidor de actualizaciones. Verifique su conexión a internet y vuelva a intentarlo."
				: args.Error.Message;

			var errorViewModel = new MessageViewModel
			{
				Title = "Error de Conexión",
				Message = errorMessage,
				ButtonCaption = "Entendido"
			};

			await dialogService.ShowDialogAsync<MessageViewModel, bool>(errorViewModel);
			return;
		}

		// 2. SI HAY UNA ACTUALIZACIÓN DISPONIBLE
		if (args.IsUpdateAvailable)
		{
			// Stays false unless one of the confirmation dialogs below returns true.
			bool shouldUpdate = false;

			// A) ACTUALIZACIÓN OBLIGATORIA
			if (args.Mandatory.Value)
			{
				// A mandatory update offers only two outcomes: update now or close the app.
				var confirmationViewModel = new ConfirmationViewModel(
					$"Actualización Requerida",
					$"La versión {args.CurrentVersion} está disponible. Usted tiene la versión {args.InstalledVersion}.\n\nEsta actualización es obligatoria para seguir usando el programa. ¿Desea actualizar ahora?");

				shouldUpdate = await dialogService.ShowDialogAsync<ConfirmationViewModel, bool>(confirmationViewModel);

				if (!shouldUpdate)
				{
					// Refusing a mandatory update ends the application, so the old version cannot
					// keep running.
					System.Windows.Application.Current.Shutdown();
					return;
				}
			}
			// B) ACTUALIZACIÓN OPCIONAL
			else
			{
				var confirmationViewModel = new ConfirmationViewModel(
					$"Nueva Versión Disponible",
					$"La versión {args.CurrentVersion} está disponible. Usted tiene la versión {args.InstalledVersion}.\n\n¿Desea actualizar la aplicación ahora?");

				shouldUpdate = await dialogService.ShowDialogAsync<ConfirmationViewModel, bool>(confirmationViewModel);
			}

			// 3. PROCESO DE DESCARGA E INSTALACIÓN
			if (shouldUpdate)
			{
				try
				{
					// DownloadUpdate puede lanzar excepciones si no tiene permisos o falla la red
					if (AutoUpdater.DownloadUpdate(args))
					{
						// A true result means the update is ready to install, so the app closes to
						// let it replace files. A false result leaves the app running.
						System.Windows.Application.Current.Shutdown();
					}
				}
				catch (Exception ex)
				{
					// Any exception from the download is shown in a dialog, and the app keeps
					// running on the current version.
					var errorViewModel = new MessageViewModel
					{
						Title = "Error al descargar",
						Message = ex.Message,
						ButtonCaption = "Cerrar"
					};

					await dialogService.ShowDialogAsync<MessageViewModel, bool>(errorViewModel);
				}
			}
		}
	}
}
