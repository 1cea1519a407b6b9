/*
 * Configure is empty, so ScheduledDownload is mapped only by Entity Framework Core conventions and
 * any attributes on the entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace DraleFen.JDescarga.Infrastructure.Configurations
{
    internal class ScheduledDownloadConfiguration : IEntityTypeConfiguration<Domain.Entities.ScheduledDownload>
    {
        public void Configure(EntityTypeBuilder<Domain.Entities.ScheduledDownload> builder)
        {
        }
    }
}
