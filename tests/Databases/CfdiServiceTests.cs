/*
 * Tests the static CfdiService against per-user databases. A CfdiDatabaseContext opens the file
 * named after the user's RFC. Each test uses its own RFC, so its rows don't mix with other tests'
 * rows. The xUnit "Databases" collection keeps these tests from running in parallel with the other
 * classes in that collection. Managed builds the stored records used as input.
 */
using DraleFen.JDescarga.Application.Services;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Infrastructure.Contexts;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JLectorCfdi.Tests.Databases;

[Collection("Databases")]
public class CfdiServiceTests
{
	/// <summary>
	/// Every record falls on the 10th of the given month of 2024, with status "V" unless another is
	/// given. The remaining fields are fixed.
	/// </summary>
	private static ManagedJCfdi Managed(string uuid, string er, int month, decimal total, string estatus = "V") => new()
	{
		UUID = uuid, ER = er, Fecha = new DateOnly(2024, month, 10), Total = total,
		Estatus = estatus, EsCancelable = "CCA", EstatusCancelacion = "", ValidacionEFOS = 200,
	};

	[Fact]
	public async Task Cfdis_are_inserted_then_updated_by_uuid_and_queried_by_period()
	{
		JDownloadUser user = new() { RFC = "UPS010101AAA" };

		var (inserted, _) = await CfdiService.UpsertCfdisAsync(user,
			[Managed("U-1", "E", 3, 100m), Managed("U-2", "E", 3, 50m), Managed("U-3", "R", 1, 70m)], CancellationToken.None);
		Assert.True(inserted);
		// U-1 already exists, so it is updated in place rather than added; the count stays 3
		// below.
		var (updated, _) = await CfdiService.UpsertCfdisAsync(user, [Managed("U-1", "E", 3, 120m, "C")], CancellationToken.None);
		Assert.True(updated);

		// Periods are the first day of each month that has rows, newest first. The two March rows
		// collapse into one period.
		Assert.Equal([new DateOnly(2024, 3, 1), new DateOnly(2024, 1, 1)], await CfdiService.GetPeriodsFromUserAsync(user));
		Assert.Equal(3, await CfdiService.QueryCountAsync(user, x => true));
		Assert.Equal(1, await CfdiService.QueryCountAsync(user, x => x.ER == "E" && x.Estatus == "C" && x.Fecha.Month == 3));
		// The "E" total uses U-1's updated amount: 120 + 50 = 170, not 100 + 50.
		Assert.Equal(170m, await CfdiService.QuerySumAmountsAsync(user, x => x.ER == "E", x => x.Total));
	}

	[Fact]
	public async Task Relations_are_stored_and_updated()
	{
		JDownloadUser user = new() { RFC = "REL010101AAA" };
		ManagedJCfdi egreso = Managed("E-1", "E", 3, 116m);
		await CfdiService.UpsertCfdisAsync(user, [egreso], CancellationToken.None);

		// The relations point at egreso.ManagedJCfdiId, read after the upsert, so the upsert must
		// have filled in the id on the object passed to it.
		var (saved, message) = await CfdiService.UpsertCfdiRelationsAsync(user,
			[new() { ManagedJCfdiId = egreso.ManagedJCfdiId, TipoRelacion = "01", UuidRelacionado = "I-1" },
			 new() { ManagedJCfdiId = egreso.ManagedJCfdiId, TipoRelacion = "01", UuidRelacionado = "I-2" }], CancellationToken.None);
		Assert.True(saved, message);

		// Upserting the same two related UUIDs with type 03 replaces their type. The table still
		// holds two rows, not four.
		var (resaved, resaveMessage) = await CfdiService.UpsertCfdiRelationsAsync(user,
			[new() { ManagedJCfdiId = egreso.ManagedJCfdiId, TipoRelacion = "03", UuidRelacionado = "I-1" },
			 new() { ManagedJCfdiId = egreso.ManagedJCfdiId, TipoRelacion = "03", UuidRelacionado = "I-2" }], CancellationToken.None);
		Assert.True(resaved, resaveMessage);

		using CfdiDatabaseContext context = new(user);
		Assert.Equal([("03", "I-1"), ("03", "I-2")],
			(await context.RelacionesCfdi.OrderBy(r => r.UuidRelacionado).ToListAsync()).Select(r => (r.TipoRelacion, r.UuidRelacionado)));
	}

	[Fact]
	public void A_context_opens_the_database_of_its_own_user()
	{
		using CfdiDatabaseContext first = new(new JDownloadUser { RFC = "PRI010101AAA" });
		using CfdiDatabaseContext second = new(new JDownloadUser { RFC = "SEG010101AAA" });

		Assert.EndsWith("PRI010101AAA.db", first.Database.GetConnectionString());
	}

	[Fact]
	public async Task The_last_update_is_kept()
	{
		JDownloadUser user = new() { RFC = "LST010101AAA" };
		// Before any update is saved, the value is an empty string.
		Assert.Empty(await CfdiService.GetLastCfdiUpdate(user));

		DateTime now = new(2024, 4, 1, 9, 30, 0);
		await CfdiService.SetLastCfdiUpdate(user, now);
		await CfdiService.SetLastCfdiUpdate(user, now.AddDays(1));

		// The value is stored as DateTime.ToString() text, and the second call overwrites the
		// first.
		Assert.Equal(now.AddDays(1).ToString(), await CfdiService.GetLastCfdiUpdate(user));
	}

	[Fact]
	public async Task Cancelled_cfdi_are_those_whose_status_differs_from_the_stored_one()
	{
		JDownloadUser user = new() { RFC = "CAN010101AAA" };
		await CfdiService.UpsertCfdisAsync(user, [Managed("C-1", "E", 3, 10m), Managed("C-2", "R", 3, 20m), Managed("C-3", "E", 3, 30m)], CancellationToken.None);

		List<Models.Cfdi> read =
		[
			new() { UUID = "C-1", Estatus = "Cancelado" },
			new() { UUID = "C-2", Estatus = "Cancelado" },
			new() { UUID = "C-3", Estatus = "Vigente" },
			new() { UUID = "C-4", Estatus = "Cancelado" },
		];

		// C-1 and C-2 were stored as "V" and now read Cancelado, so they count. C-3 is unchanged,
		// and C-4 was never stored, so neither is returned. The "E" filter then leaves only C-1,
		// because C-2 is "R".
		Assert.Equal(["C-1", "C-2"], (await CfdiService.GetCancelledCfdisAsync(user, read)).Select(c => c.UUID));
		Assert.Equal(["C-1"], (await CfdiService.GetCancelledCfdisAsync(user, read, "E")).Select(c => c.UUID));
	}

	[Fact]
	public async Task All_cfdi_of_a_user_are_deleted()
	{
		JDownloadUser user = new() { RFC = "DEL010101AAA" };
		await CfdiService.UpsertCfdisAsync(user, [Managed("D-1", "E", 3, 10m)], CancellationToken.None);

		await CfdiService.DeleteAllCfdiAsync(user);

		Assert.Equal(0, await CfdiService.QueryCountAsync(user, x => true));
	}
}
