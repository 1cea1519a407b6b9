/*
 * Stores downloaded CFDI records, their relations and a last-update setting in a per-user
 * database, and answers queries against it. Each public method builds its own CfdiDatabaseContext
 * from the user and disposes it before returning, so no context or tracked entity is shared
 * between calls. Most methods first call EnsureDatabaseExists, which applies migrations before any
 * reads or writes. The two upsert methods run inside one transaction, report percentage progress,
 * and return a success flag with a Spanish message instead of throwing. GetCancelledCfdisAsync
 * compares freshly read CFDIs against the stored ones to find those whose status changed.
 */
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Infrastructure.Contexts;
using DraleFen.JLectorCfdi.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq.Expressions;
using System.Threading;

namespace DraleFen.JDescarga.Application.Services;

public static class CfdiService {
  /// <summary>
  /// Migrates when the database cannot be reached at all, which creates it, then migrates again if
  /// any migrations are still pending, so an existing database is brought up to the current schema.
  /// </summary>
  private static async Task EnsureDatabaseExists(DbContext context) {
    if (!await context.Database.CanConnectAsync()) {
      await context.Database.MigrateAsync();
    }

    if (context.Database.GetPendingMigrations().Any()) {
      await context.Database.MigrateAsync();
    }
  }

  /// <summary>
  /// Inserts CFDIs not yet stored and updates those matched by UUID, committing all of them
  /// together only after the whole list is processed.
  /// </summary>
  public static async Task<(bool success, string message)> UpsertCfdisAsync(JDownloadUser user, List<ManagedJCfdi> cfdis, CancellationToken token, IProgress<double>? progress = null!) {
    if (cfdis is null || cfdis.Count is 0) {
      return (true, "No hay datos de CFDI para guardar.");
    }

    using CfdiDatabaseContext context = new(user);

    await EnsureDatabaseExists(context);

    // Starts at 1 and is incremented after each report, so the last item reports 100; with three
    // items the reports are 33, 67 and 100 after rounding. Being a double keeps the division from
    // truncating to zero.
    double actualProgress = 1;
    int totalTasks = cfdis.Count;

    try {
      await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync(token);

      foreach (ManagedJCfdi cfdi in cfdis) {
        ManagedJCfdi? entity = await context.ManagedJCfdis
          .FirstOrDefaultAsync(x => x.UUID == cfdi.UUID, token);

        if (entity is null) {
          context.ManagedJCfdis.Add(cfdi);
        }
        else {
          // Copies the stored key onto the incoming object so the caller's instance matches the
          // saved row; only the six fields below are overwritten on the tracked entity.
          cfdi.ManagedJCfdiId = entity.ManagedJCfdiId;

          entity.ER = cfdi.ER;
          entity.Fecha = cfdi.Fecha;
          entity.Total = cfdi.Total;
          entity.Estatus = cfdi.Estatus;
          entity.EsCancelable = cfdi.EsCancelable;
          entity.EstatusCancelacion = cfdi.EstatusCancelacion;

          context.ManagedJCfdis.Update(entity);
        }

        progress?.Report(Math.Round((actualProgress++ / totalTasks) * 100, MidpointRounding.AwayFromZero));
      }

      // Nothing reaches the database until this single save, so an error before the commit leaves
      // the transaction uncommitted when it is disposed.
      await context.SaveChangesAsync(token);
      await transaction.CommitAsync(token);
    }
    catch (OperationCanceledException) {
      return (false, "Operación cancelada.");
    }
    catch (Exception ex) {
      return (false, ex.Message);
    }
    finally {
      // Runs on success, cancellation and failure alike, resetting the progress display.
      progress?.Report(0);
    }

    return (true, "Operación exitosa.");
  }

  /// <summary>
  /// Matches relations on the pair of owning CFDI key and related UUID, adding new pairs and
  /// updating the relation type of existing ones in one transaction.
  /// </summary>
  public static async Task<(bool success, string message)> UpsertCfdiRelationsAsync(JDownloadUser user, List<RelacionCfdi> relacionesCfdi, CancellationToken token, IProgress<double>? progress = null!) {
    if (relacionesCfdi is null || relacionesCfdi.Count is 0) {
      return (true, "No hay relaciones para guardar.");
    }

    using CfdiDatabaseContext context = new(user);

    double actualProgress = 1;
    int totalTasks = relacionesCfdi.Count;

    try {
      await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync(token);

      foreach (RelacionCfdi relation in relacionesCfdi) {
        RelacionCfdi? existingRelation = await context.RelacionesCfdi
          .FirstOrDefaultAsync(x => x.ManagedJCfdiId == relation.ManagedJCfdiId && x.UuidRelacionado == relation.UuidRelacionado, token);

        if (existingRelation is null) {
          context.RelacionesCfdi.Add(relation);
        }
        else {
          existingRelation.TipoRelacion = relation.TipoRelacion;
          existingRelation.UuidRelacionado = relation.UuidRelacionado;

          context.RelacionesCfdi.Update(existingRelation);
        }

        progress?.Report(Math.Round((actualProgress++ / totalTasks) * 100, MidpointRounding.AwayFromZero));
      }

      await context.SaveChangesAsync(token);
      await transaction.CommitAsync(token);
    }
    catch (OperationCanceledException) {
      return (false, "Operación cancelada.");
    }
    catch (Exception ex) {
      return (false, ex.Message);
    }
    finally {
      progress?.Report(0);
    }

    return (true, "Operación exitosa.");
  }

  /// <summary>
  /// Removes the given entity through a fresh context, which attaches it and deletes it by its key
  /// on save.
  /// </summary>
  public static async Task DeleteCfdiAsync(JDownloadUser user, ManagedJCfdi cfdi) {
    using CfdiDatabaseContext context = new(user);

    context.ManagedJCfdis.Remove(cfdi);

    await context.SaveChangesAsync();
  }

  public static async Task DeleteAllCfdiAsync(JDownloadUser user) {
    using CfdiDatabaseContext context = new(user);

    await EnsureDatabaseExists(context);

    // ExecuteDeleteAsync issues the delete straight to the database without loading or tracking
    // the rows.
    await context.ManagedJCfdis.ExecuteDeleteAsync();
    await context.SaveChangesAsync();
  }

  public static async Task<List<DateOnly>> GetPeriodsFromUserAsync(JDownloadUser user) {
    using CfdiDatabaseContext context = new(user);

    await EnsureDatabaseExists(context);

    // Reduces each record to its year and month in the query, so several CFDIs within one month
    // yield a single entry.
    var periods = await context.ManagedJCfdis
      .AsNoTracking()
      .Select(x => new {
        x.Fecha.Year,
        x.Fecha.Month
      })
      .Distinct()
      .ToListAsync();

    // Turns each year and month into the first day of that month and sorts newest first.
    List<DateOnly> result = periods
      .Select(x => new DateOnly(x.Year, x.Month, 1))
      .OrderByDescending(date => date)
      .ToList();

    return result;
  }

  public static async Task SetLastCfdiUpdate(JDownloadUser user, DateTime now) {
    using CfdiDatabaseContext context = new(user);

    await EnsureDatabaseExists(context);

    CfdiSetting? setting = await context.CfdiSettings
      .FirstOrDefaultAsync(x => x.ConfigurationName == "LastCfdiUpdate");

    if (setting is null) {
      // Stores the time as text using the current culture's default format, and GetLastCfdiUpdate
      // returns that text unchanged.
      CfdiSetting newSetting = new() {
        ConfigurationName = "LastCfdiUpdate",
        Value = now.ToString()
      };

      context.CfdiSettings.Add(newSetting);
    }
    else {
      setting.Value = now.ToString();
    }

    await context.SaveChangesAsync();
  }

  public static async Task<string> GetLastCfdiUpdate(JDownloadUser user) {
    using CfdiDatabaseContext context = new(user);

    await EnsureDatabaseExists(context);

    CfdiSetting? setting = await context.CfdiSettings
      .AsNoTracking()
      .FirstOrDefaultAsync(x => x.ConfigurationName == "LastCfdiUpdate");

    if (setting is null) {
      // An empty string means the setting has never been written.
      return string.Empty;
    }

    return setting.Value;
  }

  public static async Task<int> QueryCountAsync(JDownloadUser user, Expression<Func<ManagedJCfdi, bool>> expression) {
    using CfdiDatabaseContext context = new(user);

    int count = await context.ManagedJCfdis
      .AsNoTracking()
      .Where(expression)
      .CountAsync();

    return count;
  }

  public static async Task<decimal> QuerySumAmountsAsync(JDownloadUser user, Expression<Func<ManagedJCfdi, bool>> expression, Expression<Func<ManagedJCfdi, decimal>> sumExpression) {
    using CfdiDatabaseContext context = new(user);

    decimal sum = await context.ManagedJCfdis
      .AsNoTracking()
      .Where(expression)
      .SumAsync(sumExpression);

    return sum;
  }

  /// <summary>
  /// Returns the CFDIs from the list whose status differs from the stored one. EorR "E" or "R"
  /// limits the comparison to stored records with that ER value, null or blank compares against all
  /// of them, and any other value leaves the lookup empty so nothing is returned.
  /// </summary>
  public static async Task<List<Cfdi>> GetCancelledCfdisAsync(JDownloadUser user, List<Cfdi> cfdis, string? EorR = null) {
    using CfdiDatabaseContext context = new(user);

    await EnsureDatabaseExists(context);

    Dictionary<string, ManagedJCfdi> knowncfdis = [];
    List<Cfdi> cancelled = [];

    if (string.Equals(EorR, "E")) {
      // ToDictionary keys by UUID and throws if two stored rows share one.
      knowncfdis = context.ManagedJCfdis.AsNoTracking().Where(x => string.Equals(x.ER, "E")).ToDictionary(x => x.UUID);
    }
    if (string.Equals(EorR, "R")) {
      knowncfdis = context.ManagedJCfdis.AsNoTracking().Where(x => string.Equals(x.ER, "R")).ToDictionary(x => x.UUID);
    }
    if (string.IsNullOrWhiteSpace(EorR)) {
      knowncfdis = context.ManagedJCfdis.AsNoTracking().ToDictionary(x => x.UUID);
    }


    foreach (Cfdi cfdi in cfdis) {
      ManagedJCfdi? jCfdi = knowncfdis.GetValueOrDefault(cfdi.UUID);

      // Only the first character of the incoming status is compared, ignoring case, with the whole
      // stored status; an incoming "Abc" matches a stored "a" but not "b". CFDIs with no stored
      // match or a blank status are skipped.
      if (jCfdi is not null &&
        !string.IsNullOrWhiteSpace(cfdi.Estatus) &&
        !string.Equals(cfdi.Estatus[..1], jCfdi.Estatus, StringComparison.OrdinalIgnoreCase)) {
        cancelled.Add(cfdi);
      }
    }

    return cancelled;
  }
}
