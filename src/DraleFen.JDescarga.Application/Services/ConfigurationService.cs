/*
 * Stores and reads named configuration values through the EF Core context, creating a new context
 * for each call. Lookup returns an empty ConfigurationOption when the name is missing or on most
 * SQLite errors. Saving inserts the name if it is absent and otherwise overwrites its value.
 */
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Infrastructure.Contexts;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JDescarga.Application.Services;

public static class ConfigurationService
{
	public static async Task<ConfigurationOption> RetrieveConfigurationAsync(string configurationName)
	{
		using JLectorCfdiContext context = new();
		try
		{
			// AsNoTracking suffices because the option is only returned and never modified. A
			// missing name yields a default ConfigurationOption, not null.
			return await context.ConfigurationOptions.AsNoTracking().FirstOrDefaultAsync(option => option.ConfigurationName == configurationName)
				?? new ConfigurationOption();
		}
		catch (SqliteException ex)
		{
			// Unexpected error.
			if (ex.SqliteErrorCode is not 1) return new ConfigurationOption();
		}

		// General database error, rebuilding the database.
		await context.Database.EnsureDeletedAsync();
		// Deleting and then migrating recreates the schema from scratch. Every stored row is lost,
		// which is why the fallback value is empty.
		await context.Database.MigrateAsync();
		return new ConfigurationOption();
	}

	public static async Task<bool> SaveOrUpdateConfigurationAsync(string configurationName, string value)
	{
		using JLectorCfdiContext context = new();
		ConfigurationOption option = new() { ConfigurationName = configurationName, Value = value };

		ConfigurationOption? existingConfiguration = await context.ConfigurationOptions.
			FirstOrDefaultAsync(option => option.ConfigurationName == configurationName);
		if (existingConfiguration is null)
		{
			// There was no configuration found; therefore, save the new one.
			context.ConfigurationOptions.Add(option);
		}
		else
		{
			// Configuration found; update it.
			existingConfiguration.Value = value;
			context.ConfigurationOptions.Update(existingConfiguration);
		}

		// Returns true when at least one row was inserted or updated.
		return await context.SaveChangesAsync() > 0;
	}
}
