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

    public CfdiDatabaseContext()
    {
        if((String.IsNullOrEmpty(DatabasePath.UserDatabaseFilename)))
        {
            ConstructConnectionString("JUsuarioCFDI.db");
        }
    }
    
    public CfdiDatabaseContext(JDownloadUser user)
    {
        ConstructConnectionString(user.RFC+".db");
    }
    private static void ConstructConnectionString(string database)
    {
        string userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\JdeJabali\JDescargaCFDI\";
        Directory.CreateDirectory(userDirectory);
        DatabasePath.UserDatabaseFilename = Path.Join(userDirectory, database);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseSqlite("Data Source="+DatabasePath.UserDatabaseFilename);
    
    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.ApplyConfiguration(new ManagedJCfdiConfiguration());
        builder.ApplyConfiguration(new CfdiSettingConfiguration());
        builder.ApplyConfiguration(new RelacionCfdiConfiguration());

        base.OnModelCreating(builder);
    }
}
