/*
 * Configures how Entity Framework Core maps ManagedJCfdi. UUID, ER and Estatus are required and
 * capped in length, and three optional text columns are capped as well. The key and relationships
 * are left to conventions.
 */
using DraleFen.JDescarga.Domain.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace DraleFen.JDescarga.Infrastructure.Configurations
{
    internal class ManagedJCfdiConfiguration : IEntityTypeConfiguration<ManagedJCfdi>
    {
        public void Configure(EntityTypeBuilder<ManagedJCfdi> builder)
        {
            // At most 36 characters, which fits a GUID in its hyphenated 8-4-4-4-12 text form.
            builder.Property(p => p.UUID)
                .IsRequired()
                .HasMaxLength(36);

            // Requerido
            builder.Property(p => p.ER)
                .IsRequired()
                .HasMaxLength(1);

            builder.Property(p => p.Estatus)
                .IsRequired()
                .HasMaxLength(1);


            // Without IsRequired, these three columns keep the nullability implied by their
            // property types.
            builder.Property(p => p.EsCancelable)
                .HasMaxLength(3);

            builder.Property(p => p.EstatusCancelacion)
                .HasMaxLength(3);

            builder.Property(p => p.ValidacionEFOS)
                .HasMaxLength(20);
        }
    }
}
