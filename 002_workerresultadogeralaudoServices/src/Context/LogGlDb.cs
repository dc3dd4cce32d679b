using Microsoft.EntityFrameworkCore;

namespace worker_resultado_geralaudo.Context
{
    /// <summary>
    /// Connection to the table LOG_GL, which LogGlServices reads and writes with raw SQL.
    /// </summary>
    public class LogGlDb : DbContext
    {
        public LogGlDb(DbContextOptions<LogGlDb> options) : base(options)
        {
        }
    }
}
