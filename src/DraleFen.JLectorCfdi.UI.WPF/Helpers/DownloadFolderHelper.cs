/*
 * Reads two configured folder paths from the configuration service. A missing value throws; the
 * path is not checked for existence.
 */
using DraleFen.JDescarga.Application.Services;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

internal static class DownloadFolderHelper
{
	public static async Task<string> GetXmlDownloadFolderPathAsync()
	{
		var configurationOption = await ConfigurationService.RetrieveConfigurationAsync("CfdiManagePath");
		// Only a null Value throws. An empty string is returned as it is.
		return configurationOption.Value ?? throw new InvalidOperationException("La ruta para administrar los CFDI no está configurada. Por favor primero configure una.");
	}

	public static async Task<string> GetReportsFolderPathAsync()
	{
		var configurationOption = await ConfigurationService.RetrieveConfigurationAsync("ReportsPath");
		return configurationOption.Value ?? throw new InvalidOperationException("La ruta de los reportes no está configurada. Por favor primero configure una.");
	}
}
