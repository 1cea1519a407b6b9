/*
 * Tests the static services that store users, settings, download requests and scheduled downloads,
 * in the shared "Databases" xUnit collection. Each test runs one life cycle in order: create, read
 * back, update, then delete. Each step relies on the state left by the one before. Results come
 * back as booleans, counts or (success, message) tuples, and the test asserts on those.
 */
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;

namespace DraleFen.JLectorCfdi.Tests.Databases;

[Collection("Databases")]
public class JDescargaServicesTests
{
	[Fact]
	public async Task Users_are_registered_updated_listed_and_deleted_with_their_cfdi_database()
	{
		// Registering a new RFC also creates that user's CFDI database file, which FindDatabase
		// then locates.
		var (registered, message) = await UsersService.RegisterOrUpdateUserAsync("AAA010101AAA", "Empresa", "clave1");
		Assert.True(registered);
		Assert.Contains("registrado", message);
		Assert.NotNull(TestEnvironment.FindDatabase("AAA010101AAA.db"));

		// The same RFC a second time updates the name and password instead of adding a user; the
		// message says "actualizado".
		var (updated, updateMessage) = await UsersService.RegisterOrUpdateUserAsync("AAA010101AAA", "Empresa Nueva", "clave2");
		Assert.True(updated);
		Assert.Contains("actualizado", updateMessage);

		JDownloadUser user = Assert.Single(await UsersService.GetUsersAsync(), u => u.RFC == "AAA010101AAA");
		Assert.Equal("Empresa Nueva", user.Name);
		Assert.Equal(("AAA010101AAA", "clave2"), await UsersService.GetUserCredentialsAsync("AAA010101AAA"));
		// An unknown RFC gives a pair of empty strings, not an exception.
		Assert.Equal(("", ""), await UsersService.GetUserCredentialsAsync("XXX010101XXX"));

		// Deleting removes the user and its database file. A second delete fails with its own
		// message and does not bring the file back.
		Assert.Equal((true, "El usuario fue eliminado con éxito."), await UsersService.DeleteUserAsync("AAA010101AAA"));
		Assert.DoesNotContain(await UsersService.GetUsersAsync(), u => u.RFC == "AAA010101AAA");
		Assert.Null(TestEnvironment.FindDatabase("AAA010101AAA.db"));
		Assert.Equal((false, "El usuario no existe."), await UsersService.DeleteUserAsync("AAA010101AAA"));
		Assert.Null(TestEnvironment.FindDatabase("AAA010101AAA.db"));
	}

	[Fact]
	public async Task Settings_are_saved_read_back_and_updated()
	{
		Assert.True(await ConfigurationService.SaveOrUpdateConfigurationAsync("ReportsPath", "/reportes"));
		Assert.Equal("/reportes", (await ConfigurationService.RetrieveConfigurationAsync("ReportsPath")).Value);

		// The same name saved again overwrites its value.
		Assert.True(await ConfigurationService.SaveOrUpdateConfigurationAsync("ReportsPath", "/otros"));
		Assert.Equal("/otros", (await ConfigurationService.RetrieveConfigurationAsync("ReportsPath")).Value);

		// An unknown name gives an option object whose fields are null, not a null object.
		ConfigurationOption unknown = await ConfigurationService.RetrieveConfigurationAsync("NoExiste");
		Assert.Null(unknown.ConfigurationName);
		Assert.Null(unknown.Value);
	}

	[Fact]
	public async Task Download_requests_keep_their_packages_when_saved_back()
	{
		DownloadRequest request = new()
		{
			RequestId = "req-1",
			ApplicantRfc = "BBB010101BBB",
			RequestStatus = 1,
			DownloadPackages = [new() { PackageId = "req-1_01" }, new() { PackageId = "req-1_02" }]
		};
		Assert.True(await DownloadRequestsService.SaveDownloadRequestAsync(request));

		// The packages come back loaded together with the request.
		DownloadRequest read = Assert.Single(await DownloadRequestsService.GetDownloadRequestsAsync("BBB010101BBB"));
		Assert.Equal(["req-1_01", "req-1_02"], read.DownloadPackages.Select(p => p.PackageId));
		Assert.Equal("BBB010101BBB", (await DownloadRequestsService.GetDownloadRequestAsync("req-1"))!.ApplicantRfc);

		read.RequestStatus = 3;
		read.Message = "Solicitud Aceptada";
		// Saving a request that was read back updates its status and message. Its two packages are
		// kept and not duplicated, as the package list below shows.
		Assert.True(await DownloadRequestsService.SaveDownloadRequestAsync(read));

		DownloadRequest saved = Assert.Single(await DownloadRequestsService.GetDownloadRequestsAsync("BBB010101BBB"));
		Assert.Equal(3, saved.RequestStatus);
		Assert.Equal("Solicitud Aceptada", saved.Message);
		Assert.Equal(["req-1_01", "req-1_02"], await DownloadRequestsService.GetPackagesId("req-1"));

		// After the delete the request and its package ids are gone, and deleting again returns
		// false.
		Assert.True(await DownloadRequestsService.DeleteRequestAsync("req-1"));
		Assert.Null(await DownloadRequestsService.GetDownloadRequestAsync("req-1"));
		Assert.Empty(await DownloadRequestsService.GetPackagesId("req-1"));
		Assert.False(await DownloadRequestsService.DeleteRequestAsync("req-1"));
	}

	[Fact]
	public async Task Scheduled_downloads_are_saved_read_and_deleted()
	{
		// Scheduled downloads are not per user, so the table is cleared first to keep rows from
		// other runs out of the assertions.
		await ScheduledDownloadsService.DeleteAllScheduledDownloadsAsync();
		Assert.False(await ScheduledDownloadsService.HasAnyScheduledDownloadsAsync());

		// The save returns how many rows it stored.
		Assert.Equal(2, await ScheduledDownloadsService.SaveAllScheduledDownloads(
			[new() { Rfc = "CCC010101CCC", RowNumber = 2 }, new() { Rfc = "DDD010101DDD", RowNumber = 3 }]));
		Assert.True(await ScheduledDownloadsService.HasAnyScheduledDownloadsAsync());
		Assert.Equal(["CCC010101CCC", "DDD010101DDD"], (await ScheduledDownloadsService.GetAllScheduledDownloadsAsync()).Select(d => d.Rfc));

		Assert.True(await ScheduledDownloadsService.DeleteAllScheduledDownloadsAsync());
		Assert.Empty(await ScheduledDownloadsService.GetAllScheduledDownloadsAsync());
	}
}
