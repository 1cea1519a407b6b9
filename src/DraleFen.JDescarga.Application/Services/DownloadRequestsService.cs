/*
 * Persists DownloadRequest entities and their DownloadPackages, keyed by the RequestId string.
 * Each method opens and disposes its own context, so returned entities are detached from it.
 * Listing by applicant RFC loads packages, while the single-request lookup does not. Saving
 * upserts: for an existing request it removes matching packages, commits that removal, copies
 * every field, and rebuilds the package list from PackageIds.
 */
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Infrastructure.Contexts;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JDescarga.Application.Services;

public static class DownloadRequestsService
{
	/// <summary>
	/// Returns an empty list when no request matches the RFC. Each request has its DownloadPackages
	/// filled in.
	/// </summary>
	public static async Task<List<DownloadRequest>> GetDownloadRequestsAsync(string applicantRfc)
	{
		using JLectorCfdiContext context = new();
		return await context.DownloadRequests
			.Include(d => d.DownloadPackages)
			.Where(d => d.ApplicantRfc == applicantRfc)
			.ToListAsync()
			.ConfigureAwait(false);
	}

	/// <summary>
	/// DownloadPackages is not included, so the collection stays unloaded on the returned entity.
	/// </summary>
	public static async Task<DownloadRequest?> GetDownloadRequestAsync(string requestId)
	{
		using JLectorCfdiContext context = new();
		return await context.DownloadRequests
			.FirstOrDefaultAsync(d => d.RequestId == requestId)
			.ConfigureAwait(false);
	}

	/// <summary>
	/// SingleOrDefaultAsync throws if more than one request shares the RequestId. A missing request
	/// yields an empty list.
	/// </summary>
	public static async Task<List<string>> GetPackagesId(string requestId)
	{
		using JLectorCfdiContext context = new();
		DownloadRequest? request = await context.DownloadRequests
			.AsNoTracking()
			.Include(r => r.DownloadPackages)
			.SingleOrDefaultAsync(r => r.RequestId == requestId)
			.ConfigureAwait(false);
		return request is not null
			? request.DownloadPackages.Select(p => p.PackageId).ToList()
			: [];
	}

	public static async Task<bool> SaveDownloadRequestAsync(DownloadRequest downloadRequest)
	{
		using JLectorCfdiContext context = new();
		// Including packages lets the context track them, so removing them from the collection
		// takes effect on save.
		DownloadRequest? existingDownloadRequest = await context.DownloadRequests
			.Include(r => r.DownloadPackages)
			.SingleOrDefaultAsync(dr => dr.RequestId == downloadRequest.RequestId);
		if (existingDownloadRequest is null)
		{
			// Adding the new request also inserts the packages it carries.
			context.DownloadRequests.Add(downloadRequest);
		}
		else
		{
			// Remove all existing packages.
			existingDownloadRequest.DownloadPackages.RemoveAll(p => p.DownloadRequestId == downloadRequest.DownloadRequestId);
			// This intermediate commit persists the package removal before the collection is
			// replaced below.
			await context.SaveChangesAsync();

			// Save details.
			existingDownloadRequest.ApplicantRfc = downloadRequest.ApplicantRfc;
			existingDownloadRequest.InitialDate = downloadRequest.InitialDate;
			existingDownloadRequest.FinalDate = downloadRequest.FinalDate;
			existingDownloadRequest.DownloadCount = downloadRequest.DownloadCount;
			existingDownloadRequest.RequestStatus = downloadRequest.RequestStatus;
			existingDownloadRequest.StatusCode = downloadRequest.StatusCode;
			existingDownloadRequest.RequestStatusCode = downloadRequest.RequestStatusCode;
			existingDownloadRequest.PfxPath = downloadRequest.PfxPath;
			existingDownloadRequest.PrivateKeyPassword = downloadRequest.PrivateKeyPassword;
			existingDownloadRequest.Message = downloadRequest.Message;
			// The new package list holds fresh instances carrying only PackageId. Any other
			// property of the incoming packages is not copied.
			existingDownloadRequest.DownloadPackages = downloadRequest.DownloadPackages.Select(p => new DownloadPackage { PackageId = p.PackageId }).ToList();
			existingDownloadRequest.DownloadRequestType = downloadRequest.DownloadRequestType;
			existingDownloadRequest.RequestDate = downloadRequest.RequestDate;
			existingDownloadRequest.SentOrReceived = downloadRequest.SentOrReceived;
			existingDownloadRequest.RemainingDownloads = downloadRequest.RemainingDownloads;
			existingDownloadRequest.XmlDownloadFolder = downloadRequest.XmlDownloadFolder;
			existingDownloadRequest.IsDownloaded = downloadRequest.IsDownloaded;
			existingDownloadRequest.WasSent = downloadRequest.WasSent;
			context.DownloadRequests.Update(existingDownloadRequest);
		}

		// True when the final save wrote any row. Rows changed by the earlier package-removal save
		// are not counted here.
		return await context.SaveChangesAsync().ConfigureAwait(false) > 0;
	}

	/// <summary>
	/// Returns false without saving when no request has the given RequestId.
	/// </summary>
	public static async Task<bool> DeleteRequestAsync(string requestId)
	{
		using JLectorCfdiContext context = new();
		DownloadRequest? request = context.DownloadRequests.FirstOrDefault(d => d.RequestId == requestId);
		if (request is null) return false;
		context.DownloadRequests.Remove(request);
		return await context.SaveChangesAsync() > 0;
	}
}
