/*
 * Backs the user management screen. It loads registered users from UsersService, edits or deletes
 * the selected user, saves one user from the form, and bulk-imports users from the first sheet of
 * an Excel workbook. SelectedUser drives editing and deletion, while Rfc and Name back the form
 * that SaveUserAsync reads. The delete, save and import commands reload RegisteredUsers from the
 * service after writing, so the bound list shows the stored state rather than local edits.
 * Problems are shown as info, warning, error or success messages instead of being rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JLectorCfdi.UI.WPF.Helpers;
using DraleFen.JLectorCfdi.UI.WPF.Security;
using DraleFen.JXLDataTableExtractor;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Users;

internal partial class UsersViewModel : ViewModelBase
{
	public UsersViewModel()
    {
    }

    [ObservableProperty]
    private ObservableCollection<JDownloadUser> _registeredUsers = [];

    [ObservableProperty]
    private string _rfc = string.Empty;

    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// Set from the list selection; the edit and delete commands stop with a warning while it is
    /// null.
    /// </summary>
    [ObservableProperty]
    private JDownloadUser? _selectedUser;

    [RelayCommand]
    private async Task EditSelectedUserAsync()
    {
        if (SelectedUser is null)
        {
            ShowWarning("Por favor seleccione el usuario registrado que desea editar.");
            return;
        }

        // This only copies the selected user into the form fields; nothing is stored until
        // SaveUserAsync runs.
        Rfc = SelectedUser.RFC;
        Name = SelectedUser.Name;
    }

    [RelayCommand]
    private async Task ImportUsersAsync()
    {
        ShowInfo("""
            Para importar los usuarios del libro de excel, debe incluir en la primer fila de la primer hoja, los siguientes encabezados:

            RFC
            Nombre
            Contraseña

            A partir de la segunda fila ingrese los datos de todos los usuarios que desee importar. Debe escribir los encabezados exactamente como se indica, con mayúsculas y minúsculas.
            """);

        var filePath = PathPicker.ShowSelectFileDialog("Seleccione el libro de excel con los usuarios", "Archivos excel (*.xls;*.xlsx)|*.xls;*.xlsx");

        if (string.IsNullOrEmpty(filePath))
            return;

        var fileExists = new FileInfo(filePath).Exists;

        if (!fileExists)
        {
            ShowWarning("El libro de excel no existe. Por favor seleccione un libro válido.");
            return;
        }

        var extractedUsers = new List<JXLDataTableExtractor.JXLExtractedData.JXLExtractedRow>();

        try
        {
            // The rows come from worksheet index 0 and are read by the headers RFC, Nombre and
            // Contraseña. The condition lambda accepts only cells with a non-empty value.
            extractedUsers = DataTableExtractor
                .Configure()
                .Workbook(filePath)
                .SearchLimits(1, 10)
                .Worksheet(0)
                .ReadOnlyTheIndicatedSheets()
                .ColumnHeader("RFC")
                .ConditionToExtractRow(cellValue => !string.IsNullOrEmpty(cellValue))
                .ColumnHeader("Nombre")
                .ColumnHeader("Contraseña")
                .GetExtractedRows();
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException)
        {
            ShowError("No se pudo leer el libro de Excel: " + ex.Message);
            return;
        }
        catch
        {
        }

        // No extracted rows, for example from missing or differently cased headers, ends the
        // import before anything is saved.
        if (extractedUsers.Count == 0)
        {
            ShowWarning("""
                No se encontraron datos de usuarios para importar, por favor asegúrese de incluir en la primer fila de la primer hoja de su libro de excel, los siguientes encabezados:

                RFC
                Nombre
                Contraseña

                A partir de la segunda fila ingrese los datos de todos los usuarios que deseé importar. Debe escribir los encabezados exactamente como se indica, con mayúsculas y minúsculas.
                """);
            return;
        }

        // This starts at 1 because the header occupies spreadsheet row 1. The first data row is
        // therefore reported as Fila 2, matching what the user sees in Excel.
        var rowCount = 1;        

        try
        {
            foreach (var extractedUser in extractedUsers)
            {
                rowCount++;

                // GetValueOrDefault yields null for an absent column, so a row without a password
                // fails the check that follows.
                var (rfc, name, password) = (extractedUser.Columns.GetValueOrDefault("RFC"),
                                            extractedUser.Columns.GetValueOrDefault("Nombre"),
                                            extractedUser.Columns.GetValueOrDefault("Contraseña"));

                // Any invalid row stops the whole import at that row. Users saved from earlier
                // rows stay saved.
                if (string.IsNullOrWhiteSpace(rfc) || string.IsNullOrWhiteSpace(password))
                {
                    ShowWarning($"Debe ingresar al menos la contraseña por cada RFC. Fila: {rowCount}");
                    return;
                }

                // An RFC must have 12 or 13 characters. For example, 11 or 14 characters rejects
                // the row, while 12 or 13 passes.
                if (rfc.Length < 12)
                {
                    ShowWarning($"El RFC es menor a 12 caracteres {rfc}. Fila: {rowCount}");
                    return;
                }

                if (rfc.Length > 13)
                {
                    ShowWarning($"El RFC es mayor a 13 caracteres {rfc}. Fila: {rowCount}");
                    return;
                }

                try
                {
                    // This inserts or updates by RFC. A false result or an exception stops the
                    // import and shows the service's message.
                    var (saved, message) = await UsersService.RegisterOrUpdateUserAsync(rfc,name, password);
                    if (!saved)
                    {
                        ShowWarning(message);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ShowWarning(ex.Message);
                    return;
                }
            }
        }
        finally
        {
            // This runs in finally, so the list is refreshed even when a row stops the import
            // partway through.
            await RetrieveRegisteredUsersAsync();
        }

        // rowCount has grown once per row from 1. For 5 rows it ends at 6 and the message reports
        // 5.
        ShowSuccess($"Usuarios guardados o actualizados: {rowCount - 1}");
    }

    [RelayCommand]
    private async Task DeleteSelectedUserAsync()
    {
        if (SelectedUser is null)
        {
            ShowWarning("Por favor seleccione el usuario registrado que desea eliminar.");
            return;
        }

        // The list is reloaded whether or not the deletion succeeded.
        var (successful, msg) = await UsersService.DeleteUserAsync(SelectedUser.RFC);

        if (successful)
            ShowSuccess(msg);
        else
            ShowWarning(msg);

        await RetrieveRegisteredUsersAsync();
    }

    private async Task RetrieveRegisteredUsersAsync()
    {
        var users = await UsersService.GetUsersAsync();
        // A new collection replaces the old one, so the generated property raises a change
        // notification and the bound list redraws.
        RegisteredUsers = new ObservableCollection<JDownloadUser>(users);
    }

    [RelayCommand]
    private async Task SaveUserAsync(object parameter)
    {
        try
        {
            // Only the length of the untrimmed RFC is checked here; the trimmed value is what gets
            // saved.
            if (string.IsNullOrEmpty(Rfc) || string.IsNullOrWhiteSpace(Rfc) || Rfc.Length < 12)
            {
                ShowWarning("Debe ingresar un nombre de usuario válido, intente de nuevo.");
                return;
            }

            // The parameter must be an object array whose first two items are the password box and
            // its confirmation box.
            var values = (object[])parameter;
            var passwordBox = (PasswordBox)values[0];
            var passwordConfirmationBox = (PasswordBox)values[1];

            // Both passwords are trimmed before they are compared, so entries differing only in
            // surrounding spaces count as a match.
            var password = passwordBox.SecurePassword.Unsecure().Trim();
            var passwordConfirm = passwordConfirmationBox.SecurePassword.Unsecure().Trim();

            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(passwordConfirm) || string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(passwordConfirm))
            {
                ShowWarning("Debe ingresar una contraseña válida dos veces, intente de nuevo.");
                return;
            }

            // The comparison is ordinal, so it is case-sensitive and culture-independent.
            if (!password.Equals(passwordConfirm, StringComparison.Ordinal))
            {
                ShowWarning("Las contraseñas no coinciden, intente de nuevo.");
                return;
            }

            // After the equality check, passwordConfirm and password hold the same text.
            var (saved, result) = await UsersService.RegisterOrUpdateUserAsync(Rfc.Trim(), Name.Trim(), passwordConfirm);
            
            if (saved)
                ShowSuccess(result);
            else
                ShowError(result);

            await RetrieveRegisteredUsersAsync();
        }
        catch (InvalidOperationException ex)
        {
            ShowError(ex.Message);
        }
    }

    public override async Task OnLoadAsync()
    {
        await RetrieveRegisteredUsersAsync();
    }

    /// <summary>
    /// There is nothing to release on unload, so an already completed task is returned.
    /// </summary>
    public override Task OnUnloadAsync()
    {
        return Task.CompletedTask;
    }
}
