/*
 * Maps ResultadoFenretixEnvioDTO as a keyless result type that is bound to no table or view.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using worker_resultado_envio.DTOs;

namespace worker_resultado_envio.Context;

public class DtoDb : DbContext
{
    public DtoDb(DbContextOptions<DtoDb> options)
        : base(options)
    {
    }

    public DbSet<ResultadoFenretixEnvioDTO> ResultadoFenretix { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Because of HasNoKey, EF Core does not track these rows, and ToView(null) leaves the type
        // mapped to no database object.
        modelBuilder.Entity<ResultadoFenretixEnvioDTO>().HasNoKey().ToView(null);
    }
}
