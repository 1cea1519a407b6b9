/*
 * Opens a SQLite database of managed CFDI records, their relations and settings, stored in a
 * folder under the user's Documents. Each context fixes its file path when it is constructed. That
 * path is also kept in DatabasePath.UserDatabaseFilename, which later parameterless contexts pick
 * up.
 */
using System;
using System.IO;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Infrastructure.Configurations;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JDescarga.Infrastructure.Contexts;

public class CfdiDatabaseContext:DbContext
{
    public DbSet<ManagedJCfdi> ManagedJCfdis{get;set;}
    public DbSet<RelacionCfdi> RelacionesCfdi{get;set;}
    public DbSet<CfdiSetting> CfdiSettings{get;set;}

    // Each context keeps the database it was created for, whatever other contexts are created after it.
    private readonly string _databaseFilename;

    /// <summary>
    /// Reuses the shared filename if one is already set, and falls back to JUsuarioCFDI.db only
    /// when it is empty.
    /// </summary>
    public CfdiDatabaseContext()
    {
        if((String.IsNullOrEmpty(DatabasePath.UserDatabaseFilename)))
        {
            ConstructDatabaseFilename("JUsuarioCFDI.db");
        }
        _databaseFilename = DatabasePath.UserDatabaseFilename;
    }
    
    public CfdiDatabaseContext(JDownloadUser user)
    {
        // Also overwrites the shared filename, so parameterless contexts created afterward open
        // this user's file, e.g. an RFC of X gives X.db.
        _databaseFilename = ConstructDatabaseFilename(user.RFC+".db");
    }
    private static string ConstructDatabaseFilename(string database)
    {
        string userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\JdeJabali\JDescargaCFDI\";
        // Does nothing if the folder exists; afterwards the joined path is both stored in the
        // shared field and returned.
        Directory.CreateDirectory(userDirectory);
        return DatabasePath.UserDatabaseFilename = Path.Join(userDirectory, database);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseSqlite("Data Source="+_databaseFilename);
    
    /// <summary>
    /// Applies the column rules of the three configuration classes before the base model step.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.ApplyConfiguration(new ManagedJCfdiConfiguration());
        builder.ApplyConfiguration(new CfdiSettingConfiguration());
        builder.ApplyConfiguration(new RelacionCfdiConfiguration());

        base.OnModelCreating(builder);
    }
}
