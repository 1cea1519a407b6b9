/*
 * Opens the application's main SQLite database, JDescargaCfdi.db in a folder under the user's
 * Documents, holding download users, configuration options, download requests and scheduled
 * downloads. Its path lives in the shared DatabasePath.DatabaseFilename, which is set the first
 * time it is found empty and read again whenever a context configures itself.
 */
using System;
using System.IO;
using System.Linq;
using DraleFen.JDescarga.Domain.Entities;
using DraleFen.JDescarga.Infrastructure.Configurations;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JDescarga.Infrastructure.Contexts;
public class JLectorCfdiContext:DbContext
{
    public DbSet<JDownloadUser> JDownloadUsers{get;set;}
    public DbSet<ConfigurationOption> ConfigurationOptions{get;set;}
    public DbSet<DownloadRequest> DownloadRequests{get;set;}
    public DbSet<ScheduledDownload> ScheduledDownloads{get;set;}

    /// <summary>
    /// Builds the path only when the shared field is empty, so a value already set is kept and the
    /// folder is created only then.
    /// </summary>
    public JLectorCfdiContext()
    {
        if((String.IsNullOrEmpty(DatabasePath.DatabaseFilename)))
        {
            string userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\JdeJabali\JDescargaCFDI\";
            Directory.CreateDirectory(userDirectory);
            DatabasePath.DatabaseFilename = Path.Join(userDirectory,"JDescargaCfdi.db");
        }
    }

    /// <summary>
    /// Reads the shared field at configuration time rather than caching it, so a later change
    /// affects contexts configured afterward.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseSqlite("Data Source="+DatabasePath.DatabaseFilename);
    
        protected override void OnModelCreating(ModelBuilder builder)
    {
        // Only scheduled downloads get a configuration class here.
        builder.ApplyConfiguration(new ScheduledDownloadConfiguration());
        base.OnModelCreating(builder);
    }
}
