/*
 * Unpacks a zip of downloaded CFDI XML files into a destination folder, naming each copy after the
 * UUID in its TimbreFiscalDigital element. DecompressAsync checks the chosen zip and folder,
 * extracts into a hidden, randomly named subfolder of the destination, and copies the XML files
 * out under their new names. It then opens the destination in the shell, and it deletes the
 * temporary subfolder whether or not the copy succeeded. The picker commands fill ZipFilename and
 * DestinationRoute.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;

internal partial class XmlExtractionViewModel : ViewModelBase
{
    /// <summary>
    /// Receives the renamed XML files and also holds the temporary extraction subfolder.
    /// </summary>
    [ObservableProperty] private string? _destinationRoute;
    [ObservableProperty] private string? _zipFilename;

    public event EventHandler<bool>? ReturnToCfdiDownloaderView;

    public XmlExtractionViewModel() =>
        ReturnToCfdiDownloaderView += async (_, _) => await NavigateFromChildViewModelAsync(nameof(CfdiDownloaderViewModel));

    [RelayCommand]
    private async Task DecompressAsync()
    {
        // The zip must be named, must exist and must end in .zip in any letter case.
        if (string.IsNullOrEmpty(ZipFilename)
               || !File.Exists(ZipFilename)
               || !string.Equals(Path.GetExtension(ZipFilename), ".zip", StringComparison.OrdinalIgnoreCase))
        {
            ShowWarning("Por favor seleccione un archivo zip válido.");

            return;
        }

        if (string.IsNullOrEmpty(DestinationRoute))
        {
            ShowWarning("Por favor seleccione la carpeta de destino.");

            return;
        }

        // Carpeta temporal nueva: no toma ninguna carpeta del usuario ni archivos de un intento anterior.
        var xmlTempFolderPath = Path.Combine(DestinationRoute, Path.GetRandomFileName());

        // On failure the error has already been shown, so the command just returns.
        if (!TryCreateDirectories(xmlTempFolderPath, DestinationRoute))
            return;

        try
        {
            ZipFile.ExtractToDirectory(ZipFilename, xmlTempFolderPath);

            // An XML file without a readable or usable UUID throws and stops the loop; files
            // copied before it stay in the destination.
            await CopyAndRenameXmlAsync(xmlTempFolderPath, DestinationRoute);

            Process.Start(new ProcessStartInfo(DestinationRoute) { UseShellExecute = true });

            ShowSuccess("XML descomprimidos y renombrados exitosamente.");
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            // Runs on both success and failure and removes the extracted files together with their
            // subfolders.
            Directory.Delete(xmlTempFolderPath, true);
        }
    }

    private bool TryCreateDirectories(string tempFolder, string destinationRoute)
    {
        try
        {
            var folder = Directory.CreateDirectory(tempFolder);
            // Hiding the folder keeps it out of normal folder listings while it exists.
            folder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

            Directory.CreateDirectory(destinationRoute);

            return true;
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);

            return false;
        }
    }

    private static async Task CopyAndRenameXmlAsync(string xmlTempFolderPath, string xmlFolderPath)
    {
        // Only XML files at the top level of the extraction are handled; files inside subfolders
        // of the zip are not copied.
        foreach (var xml in Directory.GetFiles(xmlTempFolderPath, "*.xml"))
        {
            using (var stream = File.OpenRead(xml))
            {
                var xmlFile = await XDocument.LoadAsync(stream, LoadOptions.None, default);
                // Matches on local name only, so the element is found whatever namespace it has;
                // the first match in document order wins.
                var stampElement = xmlFile.Descendants().FirstOrDefault(x => x.Name.LocalName == "TimbreFiscalDigital")
                                   ?? throw new InvalidOperationException("No pudo leerse el UUID del CFDI descargado por el Web Service. \"" + xml + "\"");
                var uuid = stampElement.Attribute("UUID") ?? throw new InvalidOperationException("No pudo leerse el UUID del CFDI descargado por el Web Service. \"" + xml + "\"");

                // Upper-casing gives the same file name for a UUID whatever letter case it was
                // written in.
                var fileName = uuid.Value.ToUpper() + ".xml";

                // Rejects UUID values that contain path separators or characters invalid in file
                // names, so each copy lands directly in the destination folder.
                if (fileName != Path.GetFileName(fileName)
                    || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    throw new InvalidOperationException("El UUID del CFDI no es un nombre de archivo válido. \"" + xml + "\"");

                // Overwrites any existing file of the same name, so when two XML files share a
                // UUID only the last one copied remains.
                File.Copy(xml, Path.Combine(xmlFolderPath, fileName), true);
            }
        }
    }

    [RelayCommand]
    private void SearchZipFile()
    {
        ZipFilename = PathPicker.ShowSelectFileDialog("Seleccione el archivo .zip", "Archivos zip (*.zip)|*.zip");
    }

    [RelayCommand]
    private void ReturnToCfdiDownloader()
    {
        ReturnToCfdiDownloaderView?.Invoke(this, true);
    }

    [RelayCommand]
    private void SetDestinationRoute()
    {
        DestinationRoute = PathPicker.ShowSelectFolderDialog("Seleccione la carpeta de destino", null);
    }

    public override Task OnLoadAsync()
    {
        return Task.CompletedTask;
    }

    public override Task OnUnloadAsync()
    {
        return Task.CompletedTask;
    }
}
