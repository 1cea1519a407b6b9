/*
 * Shows a summary of a download run in a dialog: the overall, cancelled, downloaded, failed and
 * in-folder counts, the target folder and an optional limit warning. The attributed fields become
 * generated properties that raise change notifications for the bound view. A generated
 * OpenFolderCommand opens that folder through the shell.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;
using DraleFen.JLectorCfdi.UI.WPF.Views;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;

internal partial class ResultsOfDownloadViewModel : ViewModelBase, IDialogViewModel<bool>
{
   [ObservableProperty]
   private int _totalCfdi;

   [ObservableProperty]
   private int _totalCancelled;

   [ObservableProperty]
   private int _totalDownloaded;

   [ObservableProperty]
   private int _totalFailed;

   [ObservableProperty]
   private int _totalCfdiInFolder;

   [ObservableProperty]
   private string _folderPath;

   [ObservableProperty]
   private string? _limitWarningMessage;

   public bool DialogResult { get; }

   public string Title { get; set; }

   public string Message { get; set; }

   public ICommand CloseCommand { get; }

   public override Task OnLoadAsync() => Task.CompletedTask;

   public override Task OnUnloadAsync() => Task.CompletedTask;

   /// <summary>
   /// Directory.Exists returns false for a null or missing path, so nothing is launched then.
   /// UseShellExecute makes the shell open the directory instead of trying to run it as a program.
   /// </summary>
   [RelayCommand]
   private void OpenFolder()
   {
      if (!Directory.Exists(FolderPath))
         return;

      var psi = new ProcessStartInfo(FolderPath)
      {
         UseShellExecute = true
      };
      Process.Start(psi);
   }
}
