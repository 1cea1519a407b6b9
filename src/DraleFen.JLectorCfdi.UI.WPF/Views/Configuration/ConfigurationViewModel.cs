/*
 * Holds the three CFDI settings for the configuration screen. It loads them from
 * ConfigurationService by key when constructed and writes them back under the same keys on save.
 * The folder commands fill the path properties from a picker. The save command checks those paths
 * through ValidateCfdiSettings, but only when automatic management is on. The keys AutoManageCfdi,
 * CfdiManagePath and ReportsPath must match between load and save, and the flag is stored as text
 * and parsed back with bool.TryParse.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Configuration;

internal partial class ConfigurationViewModel : ViewModelBase
{
    [ObservableProperty]
    bool _autoManageCfdi;

    [ObservableProperty]
    string _cfdiManagePath = string.Empty;

    [ObservableProperty]
    string _reportsPath = string.Empty;

    public ConfigurationViewModel()
    {
        _ = RetrieveSettingsAsync(); //Ignored warning of not awaiting on purpose.
    }

    [RelayCommand]
    void SelectReportPath()
    {
        string? path = PathPicker
            .ShowSelectFolderDialog("Seleccione la carpeta en donde se guardarán los reportes de CFDI");
        // A cancelled dialog leaves the current path untouched.
        if (string.IsNullOrEmpty(path))
            return;
        // The path is kept even if the folder is missing; the warning only informs, and saving
        // rejects it later through ValidateCfdiSettings.
        ReportsPath = path;
        DirectoryInfo reportsDirectory = new DirectoryInfo(ReportsPath);
        if (! reportsDirectory.Exists)
        {
            ShowWarning("El directorio para guardar los reportes de CFDI no existe.");
            return;
        }
    }

    [RelayCommand]
    void SelectXmlPath()
    {
        string? path = PathPicker
            .ShowSelectFolderDialog("Seleccione la carpeta en donde se administrarán los CFDI");
        if (string.IsNullOrEmpty(path))
            return;
        CfdiManagePath = path;
        DirectoryInfo cfdisDirectory = new DirectoryInfo(CfdiManagePath);
        if (! cfdisDirectory.Exists)
        {
            ShowWarning("El directorio para administrar los CFDI no existe.");
            return;
        }
    }
    
    [RelayCommand]
    async Task RetrieveSettingsAsync()
    {
        ConfigurationOption autoManageConfig = await ConfigurationService
            .RetrieveConfigurationAsync("AutoManageCfdi");
        // A missing or unparseable value leaves AutoManageCfdi at its current value, false by
        // default; the "True"/"False" text written on save parses back.
        if (bool.TryParse(autoManageConfig.Value, out bool autoManage))
            AutoManageCfdi = autoManage;

        ConfigurationOption cfdisPathConfig = await ConfigurationService
            .RetrieveConfigurationAsync("CfdiManagePath");
        CfdiManagePath = cfdisPathConfig.Value ?? string.Empty;

        ConfigurationOption reportsPathConfig = await ConfigurationService
            .RetrieveConfigurationAsync("ReportsPath");
        ReportsPath = reportsPathConfig.Value ?? string.Empty;
    }

    [RelayCommand]
    async Task SaveSettingsAsync()
    {
        try
        {
            // Paths are validated and saved only when auto-management is on; with it off, only the
            // flag is written and any stored paths stay as they were.
            if (AutoManageCfdi)
            {
                // Failed validation returns before anything is saved, including the flag.
                if (! ValidateCfdiSettings()) return;
                await ConfigurationService
                    .SaveOrUpdateConfigurationAsync("CfdiManagePath", CfdiManagePath);
                await ConfigurationService
                    .SaveOrUpdateConfigurationAsync("ReportsPath", ReportsPath);
            }
            await ConfigurationService
                .SaveOrUpdateConfigurationAsync("AutoManageCfdi", AutoManageCfdi.ToString());

            ShowSuccess("Configuración guardada exitosamente.");
        }
        catch (Exception ex)
        {
            // Saves that finished before the exception are not rolled back.
            ShowError(ex.Message);
        }
    }

    bool ValidateCfdiSettings()
    {
        if (string.IsNullOrWhiteSpace(CfdiManagePath))
        {
            ShowWarning("Debe ingresar al menos la ruta para administrar los CFDI.");
            return false;
        }
        if (! Directory.Exists(CfdiManagePath))
        {
            ShowWarning("El directorio para administrar los CFDI no existe.");
            return false;
        }
        // ReportsPath is optional: an empty or whitespace value passes, while a non-empty one must
        // exist, so "C:\Cfdi" (existing) with "" returns true.
        if (! string.IsNullOrWhiteSpace(ReportsPath) && ! Directory.Exists(ReportsPath))
        {
            ShowWarning("La ruta por defecto para guardar los reportes no existe.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Settings are already requested from the constructor, so loading does nothing more.
    /// </summary>
    public override Task OnLoadAsync() => Task.CompletedTask;

    public override Task OnUnloadAsync() => Task.CompletedTask;
}
