using DraleFen.JDescarga.Application.Services;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

internal static class DownloadFolderHelper
{
	public static async Task<string> GetXmlDownloadFolderPathAsync()
	{
		var configurationOption = await ConfigurationService.RetrieveConfigurationAsync("CfdiManagePath");
		return configurationOption!.Value!;
	}

	public static async Task<string> GetReportsFolderPathAsync()
	{
		var configurationOption = await ConfigurationService.RetrieveConfigurationAsync("ReportsPath");
		return configurationOption!.Value!;
	}
}
