/*
 * Maps the CfdiSetting entity's name and value as required text columns, capped at 250 and 350
 * characters, when CfdiDatabaseContext builds its model.
 */
using DraleFen.JDescarga.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace DraleFen.JDescarga.Infrastructure.Configurations;

internal class CfdiSettingConfiguration : IEntityTypeConfiguration<CfdiSetting>
{
    public void Configure(EntityTypeBuilder<CfdiSetting> builder)
    {
        builder.Property(x=>x.ConfigurationName).IsRequired().HasMaxLength(250);
        builder.Property(x=>x.Value).IsRequired().HasMaxLength(350);
    }
}
