#pragma warning disable IDE0300
using System;
using DraleFen.JDescarga.Infrastructure.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
 
#nullable disable

namespace DraleFen.JDescarga.Infrastructure.Migrations.CfdiDatabase
{
    [DbContext(typeof(CfdiDatabaseContext))]
    [Migration("20260621011307_er-migration")]
    public class ermigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "ER",
                table: "ManagedJCfdis",
                type: "TEXT",
                maxLength: 1,
                nullable: false,
                defaultValue: "");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ER",
                table: "ManagedJCfdis");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.9");

            modelBuilder.Entity("DraleFen.JDescarga.Domain.Entities.CfdiSetting", b =>
                {
                    b.Property<int>("CfdiSettingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ConfigurationName")
                        .IsRequired()
                        .HasMaxLength(250)
                        .HasColumnType("TEXT");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(350)
                        .HasColumnType("TEXT");

                    b.HasKey("CfdiSettingId");

                    b.ToTable("CfdiSettings");
                });

            modelBuilder.Entity("DraleFen.JDescarga.Domain.Entities.ManagedJCfdi", b =>
                {
                    b.Property<long>("ManagedJCfdiId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ER")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("TEXT");

                    b.Property<string>("EsCancelable")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Estatus")
                        .IsRequired()
                        .HasMaxLength(1)
                        .HasColumnType("TEXT");

                    b.Property<string>("EstatusCancelacion")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Fecha")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Total")
                        .HasColumnType("TEXT");

                    b.Property<string>("UUID")
                        .IsRequired()
                        .HasMaxLength(36)
                        .HasColumnType("TEXT");

                    b.Property<short>("ValidacionEFOS")
                        .HasMaxLength(20)
                        .HasColumnType("INTEGER");

                    b.HasKey("ManagedJCfdiId");

                    b.ToTable("ManagedJCfdis");
                });

            modelBuilder.Entity("DraleFen.JDescarga.Domain.Entities.RelacionCfdi", b =>
                {
                    b.Property<long>("ManagedJCfdiId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TipoRelacion")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("TEXT");

                    b.Property<string>("UuidRelacionado")
                        .IsRequired()
                        .HasMaxLength(36)
                        .HasColumnType("TEXT");

                    b.HasIndex("ManagedJCfdiId");

                    b.ToTable("RelacionesCfdi");
                });

            modelBuilder.Entity("DraleFen.JDescarga.Domain.Entities.RelacionCfdi", b =>
                {
                    b.HasOne("DraleFen.JDescarga.Domain.Entities.ManagedJCfdi", "ManagedJCfdi")
                        .WithMany()
                        .HasForeignKey("ManagedJCfdiId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ManagedJCfdi");
                });
#pragma warning restore 612, 618
        }
    }
}
