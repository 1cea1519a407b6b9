using DraleFen.JDescarga.Infrastructure.Contexts;
using DraleFen.JDescarga.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JDescarga.Application.Services;

public static class UsersService
{
    /// <summary>
    /// Registers a new user or updates an existing one in the system.
    /// </summary>
    /// <param name="rfc">The RFC of the user (Mexican fiscal ID).</param>
    /// <param name="name">The name of the user.</param>
    /// <param name="password">The password of the user.</param>
    /// <returns>Returns a tuple (bool success, string message) indicating the operation result.</returns>
    public static async Task<(bool success, string message)> RegisterOrUpdateUserAsync(string rfc, string name, string password)
    {
        using JLectorCfdiContext context = new();
        
        await EnsureDatabaseExists(context); // Ensure JDownload database exists before any operations
        
        var existingUser = await context.JDownloadUsers.FirstOrDefaultAsync(user => user.RFC == rfc);
        // Updating an existing user leaves that user's CFDI database untouched. The first row
        // found for the RFC is the one changed.
        if (existingUser is not null)
        {
            // User found, update information and return
            existingUser.Name = name;
            existingUser.Password = password;
            context.JDownloadUsers.Update(existingUser);
            await context.SaveChangesAsync();
            return (true, "El usuario ha sido actualizado con éxito.");
        }

        // New user; save to database and initialize CFDI database
        JDownloadUser newUser = new() { RFC = rfc, Name = name, Password = password };
        context.JDownloadUsers.Add(newUser);
        // The user row is stored before the CFDI database is created, so if that creation fails
        // the row remains.
        await context.SaveChangesAsync();

        using CfdiDatabaseContext userContext = new(new JDownloadUser { RFC = rfc });
        await EnsureDatabaseExists(userContext); // Ensure CFDI user database exists

        return (true, "El usuario ha sido registrado con éxito.");
    }

    /// <summary>
    /// Retrieves all registered JDownload users asynchronously.
    /// </summary>
    /// <returns>A task representing the asynchronous operation, yielding a list of <see cref="JDownloadUser"/> objects.</returns>
    public static async Task<List<JDownloadUser>> GetUsersAsync()
    {
        using var context = new JLectorCfdiContext();
        await EnsureDatabaseExists(context); // Ensure the JDownload user management database exists
        // Returned users are detached, so changing them has no effect without a new context.
        return await context.JDownloadUsers.AsNoTracking().ToListAsync();
    }

    /// <summary>
    /// Retrieves the stored credentials (RFC and Password) for a specific user by their RFC.
    /// </summary>
    /// <param name="rfc">The RFC of the user.</param>
    /// <returns>
    /// A task representing the asynchronous operation, yielding a ValueTuple containing the RFC and Password.
    /// Returns empty strings if the user is not found.
    /// </returns>
    public static async Task<(string rfc, string password)> GetUserCredentialsAsync(string rfc)
    {
        using var context = new JLectorCfdiContext();
        await EnsureDatabaseExists(context); // Ensure the JDownload user management database exists
        var user = await context.JDownloadUsers.AsNoTracking().FirstOrDefaultAsync(user => user.RFC == rfc);
        return user is null ? ("", "") : (user.RFC, user.Password);
    }

    /// <summary>
    /// Deletes a user and their dedicated CFDI database by their RFC.
    /// </summary>
    /// <param name="rfc">The RFC of the user.</param>
    /// <returns>
    /// A task representing the asynchronous operation, yielding a ValueTuple (bool success, string message).
    /// </returns>
    public static async Task<(bool success, string message)> DeleteUserAsync(string rfc)
    {
        using var context = new JLectorCfdiContext();
        await EnsureDatabaseExists(context); // Ensure the JDownload user management database exists

        var user = await context.JDownloadUsers.FirstOrDefaultAsync(user => user.RFC == rfc);
        if (user is null)
        {
            return (false, "El usuario no existe.");
        }

        using CfdiDatabaseContext userContext = new(new JDownloadUser { RFC = rfc });
        await EnsureDatabaseExists(userContext); // Ensure the user's specific CFDI database exists before deleting

        // The row is removed and saved before the file is dropped. If EnsureDeletedAsync fails,
        // the user is gone but the CFDI database file stays.
        context.JDownloadUsers.Remove(user);
        await context.SaveChangesAsync();
        await userContext.Database.EnsureDeletedAsync();
        return (true, "El usuario fue eliminado con éxito.");
    }

    /// <summary>
    /// Ensures that the database for the specified context exists and applies migrations if necessary.
    /// </summary>
    /// <param name="context">The DbContext instance for which to ensure database existence.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    private static async Task EnsureDatabaseExists(DbContext context)
    {
        if (!await context.Database.CanConnectAsync())
        {
            await context.Database.MigrateAsync();
        }
    }
}
