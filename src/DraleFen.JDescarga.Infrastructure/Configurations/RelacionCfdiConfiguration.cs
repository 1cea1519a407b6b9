/*
 * Maps RelacionCfdi with a composite key of ManagedJCfdiId and UuidRelacionado, so one CFDI can
 * list a given related UUID only once, whatever its TipoRelacion.
 */
using DraleFen.JDescarga.Domain.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace DraleFen.JDescarga.Infrastructure.Configurations;

internal class RelacionCfdiConfiguration : IEntityTypeConfiguration<RelacionCfdi>
{
    public void Configure(EntityTypeBuilder<RelacionCfdi> builder)
    {
        builder.HasKey(p => new { p.ManagedJCfdiId, p.UuidRelacionado });

        builder.Property(p => p.ManagedJCfdiId)
            .IsRequired();

        builder.Property(p => p.TipoRelacion)
            .IsRequired()
            .HasMaxLength(2);

        // Uses the same 36-character limit as ManagedJCfdi.UUID.
        builder.Property(p => p.UuidRelacionado)
            .IsRequired()
            .HasMaxLength(36);
    }
}
