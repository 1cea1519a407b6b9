using DraleFen.JDescarga.Domain.Entities;

namespace DraleFen.JDescarga.Infrastructure.Contexts;

// All different database contexts use the same path (e.g. migrations)
// we set the path once (e.g. the constructor does not have parameters),
// what changes between context is only the database filename.
internal static class DatabasePath{
    /// <summary>
    /// Empty means unset; JLectorCfdiContext fills it when first constructed, so assign it earlier
    /// to redirect.
    /// </summary>
    public static string DatabaseFilename = string.Empty;
    public static string UserDatabaseFilename = string.Empty;
}
