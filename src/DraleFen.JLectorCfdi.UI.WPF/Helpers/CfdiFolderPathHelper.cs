/*
 * Builds and creates per-taxpayer folders for downloaded CFDI files. The root is either a default
 * folder on the desktop or a path set by the user, chosen by the AutoManageCfdi option. Below the
 * root come the RFC folder and then a subtree for browser or web-service downloads. Each public
 * method creates the whole directory chain and returns its full path.
 */
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using System.IO;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

public static class CfdiFolderPathHelper
{
	private const string DefaultRootFolderName = "Descarga de CFDI";

	public static async Task<string> GetNavegadorDownloadFolderAsync(string rfc, string cfdiDownloadType, string periodo)
	{
		string basePath = await GetCfdiRootFolderAsync(rfc);
		// Example with auto-management off: rfc "ABC", type "T", periodo "P1" gives
		// Desktop\Descarga de CFDI\ABC\Navegador\T\P1.
		string combinedPath = Path.Combine(basePath, "Navegador", cfdiDownloadType, periodo);
		// Creates any missing parent folders and does nothing for folders that already exist.
		DirectoryInfo directory = Directory.CreateDirectory(combinedPath);
		return directory.FullName;
	}

	public static async Task<string> GetWebServiceDownloadFolderAsync(string rfc, string sentOrReceived, string downloadRequestType)
	{
		// Only the exact strings "Enviados" and "Recibidos" are accepted, case included. Any other
		// value throws before a folder is created.
		string sentOrReceivedFolder = sentOrReceived switch
		{
			"Enviados" => "Facturas Emitidas",
			"Recibidos" => "Facturas Recibidas",
			_ => throw new InvalidOperationException("No se ha especificado un folder para descargar los CFDI"),
		};

		string basePath = await GetCfdiRootFolderAsync(rfc);
		string combinedPath = Path.Combine(basePath, "Web Service", downloadRequestType, sentOrReceivedFolder);
		DirectoryInfo directory = Directory.CreateDirectory(combinedPath);
		return directory.FullName;
	}

	private static async Task<string> GetCfdiRootFolderAsync(string rfc)
	{
		// A null or blank RFC puts files under a shared "SIN_RFC" folder.
		string safeRfc = string.IsNullOrWhiteSpace(rfc) ? "SIN_RFC" : rfc;
		string baseFolder = await GetBaseFolderAsync();
		return Path.Combine(baseFolder, safeRfc);
	}

	private static async Task<string> GetBaseFolderAsync()
	{
		ConfigurationOption? autoManageOption = await ConfigurationService.RetrieveConfigurationAsync("AutoManageCfdi");

		// Auto-management is on only when the option exists and parses as true. A missing,
		// unparsable or false value falls back to the desktop folder.
		if (!(bool.TryParse(autoManageOption?.Value, out bool isAutoManage) && isAutoManage))
		{
			// ESCRITORIO/Descarga de CFDI, no necesita validación
			string desktopRoot = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			return Path.Combine(desktopRoot, DefaultRootFolderName);
		}

		// Usa la ruta configurada por el usuario
		ConfigurationOption cfdiManageOption = await ConfigurationService.RetrieveConfigurationAsync("CfdiManagePath");

		// When auto-management is on, the configured path must already exist. It is never created
		// here, and the exception goes to the caller.
		if (cfdiManageOption is null ||
			string.IsNullOrWhiteSpace(cfdiManageOption.Value) ||
			!Directory.Exists(cfdiManageOption.Value))
		{
			// Un error se manejará en donde se llame este servicio
			throw new InvalidOperationException("La ruta para administrar los CFDI no existe. Por favor primero configure una.");
		}

		return cfdiManageOption.Value;
	}
}
