/*
 * Lets EF Core read result rows into the ResultadoFenretixDTO and ResultadoFenretixImagemDTO
 * shapes. Both are keyless here, so EF Core can query them but cannot track, insert, update or
 * delete them.
 */
using Microsoft.EntityFrameworkCore;
using worker_resultado.DTOs;

namespace worker_resultado.Context
{
    public class DtoDb : DbContext
    {
        public DtoDb(DbContextOptions<DtoDb> options) : base(options)
        {
        }
        public DbSet<ResultadoFenretixDTO> ResultadoFenretix { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Entity<ResultadoFenretixDTO>().HasNoKey();
            // This type has no DbSet in this context, so it is reached through Set<T>() instead of
            // a property.
            modelBuilder.Entity<ResultadoFenretixImagemDTO>().HasNoKey();

        }
    }
}
