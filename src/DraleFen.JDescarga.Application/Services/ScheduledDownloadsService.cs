/*
 * Reads, checks for, bulk-inserts and bulk-deletes ScheduledDownload rows, using a fresh context
 * for each call.
 */
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Infrastructure.Contexts;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JDescarga.Application.Services;

public static class ScheduledDownloadsService
{
	public static async Task<List<ScheduledDownload>> GetAllScheduledDownloadsAsync()
	{
		using JLectorCfdiContext context = new();
		return await context.ScheduledDownloads.ToListAsync().ConfigureAwait(false);
	}

	public static async Task<bool> HasAnyScheduledDownloadsAsync()
	{
		using JLectorCfdiContext context = new();
		// AnyAsync only tests for existence, so no rows are loaded.
		return await context.ScheduledDownloads.AsNoTracking().AnyAsync().ConfigureAwait(false);
	}

	public static async Task<int> SaveAllScheduledDownloads(IEnumerable<ScheduledDownload> downloads)
	{
		using JLectorCfdiContext context = new();
		await context.ScheduledDownloads.AddRangeAsync(downloads).ConfigureAwait(false);
		// Returns the number of rows written, for example 3 when three downloads are passed in.
		return await context.SaveChangesAsync().ConfigureAwait(false);
	}

	public static async Task<bool> DeleteAllScheduledDownloadsAsync()
	{
		using JLectorCfdiContext context = new();
		// ExecuteDeleteAsync issues a single DELETE in the database without loading entities. The
		// method reports true whatever number of rows was removed.
		await context.ScheduledDownloads.ExecuteDeleteAsync().ConfigureAwait(false);
		return true;
	}
}
