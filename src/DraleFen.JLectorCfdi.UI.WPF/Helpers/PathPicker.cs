/*
 * Wraps the folder, save-file and open-file dialogs and returns the chosen path as a string.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

public static class PathPicker
{
	public static string ShowSelectFolderDialog(string title, string? initialDirectory = null)
	{
		var dialog = new FolderBrowserDialog()
		{
			ShowHiddenFiles = true,
			Description = title
		};

		// Establecer el directorio inicial si se proporciona
		if (!string.IsNullOrEmpty(initialDirectory))
		{
			dialog.InitialDirectory = initialDirectory;
		}

		// The dialog result is not checked. Callers detect a cancel by the returned path, which
		// stays empty if nothing was picked.
		var result = dialog.ShowDialog();
		return dialog.SelectedPath;
	}

	public static string ShowSaveFileDialog(string title, string filter)
	{
		var dialog = new SaveFileDialog()
		{
			Title = title,
			Filter = filter
		};

		// The main window owns the dialog, so it stays modal to that window. On cancel, FileName
		// stays empty.
		dialog.ShowDialog(System.Windows.Application.Current.MainWindow);

		return dialog.FileName ?? string.Empty;
	}

	public static string ShowSelectFileDialog(string title, string filter)
	{
		var dialog = new OpenFileDialog()
		{
			Filter = filter,
			Title = title
		};

		dialog.ShowDialog(System.Windows.Application.Current.MainWindow);

		// On cancel the dialog leaves FileName empty, and that empty string is returned.
		return dialog.FileName;
	}
}
