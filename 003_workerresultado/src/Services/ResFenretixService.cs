/*
 * Inserts and updates ResFenretix rows, using a fresh DI scope and context per call. AddItem
 * numbers each new row per patient as the current maximum plus one and writes a readable INSERT
 * statement for it to a debug file. It then saves, retrying with a higher number when a concurrent
 * insert took the same one. SetStatus later updates a row found by patient and number with status,
 * message, time and the NWA ids of a stored exchange.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;
using worker_resultado.Context;
using worker_resultado.Entity;
using worker_resultado.Interface;

namespace worker_resultado.Services
{
    public class ResFenretixService : IResFenretixService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public ResFenretixService(IServiceScopeFactory serviceScopeFactory) 
        {
            _serviceScopeFactory = serviceScopeFactory;
        }
        /// <summary>
        /// Builds the statement from EF metadata: the mapped table and schema (dbo when none is
        /// set), each property's column name for that table or else its property name, and each
        /// current value as a literal. The text is appended, never overwritten, to
        /// sql-debug-resfenretix.log in the application base folder, in UTF-8.
        /// </summary>
        private void LogInsertDebug(ResFenretixDb context, ResFenretix e)
        {
            var baseDir = AppContext.BaseDirectory;
            var logFile = Path.Combine(baseDir, "sql-debug-resfenretix.log");

            var entry = context.Entry(e);
            var entityType = entry.Metadata;

            var tableName = entityType.GetTableName();
            var schema = entityType.GetSchema() ?? "dbo";

            var storeObject = StoreObjectIdentifier.Table(tableName!, schema);

            var colunas = new List<string>();
            var valores = new List<string>();

            foreach (var property in entityType.GetProperties())
            {
                var columnName = property.GetColumnName(storeObject) ?? property.Name;
                var value = entry.Property(property.Name).CurrentValue;

                colunas.Add($"[{columnName}]");
                valores.Add(ToSqlLiteral(value));
            }

            var sql = new System.Text.StringBuilder();

            sql.AppendLine("================================================");
            sql.AppendLine($"DEBUG INSERT ResFenretix - {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sql.AppendLine();

            sql.Append("INSERT INTO ");
            sql.Append($"[{schema}].[{tableName}]");
            sql.AppendLine();

            sql.Append("    (");
            sql.Append(string.Join(", ", colunas));
            sql.AppendLine(")");

            sql.AppendLine("VALUES");

            sql.Append("    (");
            sql.Append(string.Join(", ", valores));
            sql.AppendLine(");");

            sql.AppendLine("================================================");
            sql.AppendLine();

            Directory.CreateDirectory(Path.GetDirectoryName(logFile)!);

            File.AppendAllText(
                logFile,
                sql.ToString(),
                System.Text.Encoding.UTF8
            );
        }
        /// <summary>
        /// Formats a value for the debug text only; the result is never executed. Strings double
        /// their quotes (a'b becomes 'a''b'), dates use a fixed year-first pattern, bool becomes 1
        /// or 0, and byte arrays become hex such as 0x0AFF. Other values use invariant culture, so
        /// decimals keep a dot.
        /// </summary>
        private static string ToSqlLiteral(object? value)
        {
            if (value == null || value == DBNull.Value)
                return "NULL";

            return value switch
            {
                string s => "'" + s.Replace("'", "''") + "'",
                DateTime d => $"'{d:yyyy-MM-dd HH:mm:ss.fff}'",
                DateTimeOffset d => $"'{d:yyyy-MM-dd HH:mm:ss.fff zzz}'",
                bool b => b ? "1" : "0",
                Guid g => $"'{g}'",
                byte[] bytes => "0x" + BitConverter.ToString(bytes).Replace("-", ""),
                _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "NULL"
            };
        }
        /// <summary>
        /// The next number is the current maximum for this patient plus 1. When another insert for
        /// the same patient takes that number first, the maximum is read again and the insert is
        /// retried. Returns the new rsp_num, or 0 if nothing was saved.
        /// </summary>
        public int AddItem(ResFenretix e)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<ResFenretixDb>();
                // A caller-supplied time is kept; only a missing one is filled with local now.
                if (e.rsp_dthr == null)
                {
                    e.rsp_dthr = DateTime.Now;
                }
                while (true)
                {
                    // The maximum is read fresh on each pass, so a retry takes the number after
                    // whatever the concurrent insert stored.
                    e.rsp_num = GetMaxRspNum(e.rsp_pac, context) + 1;
                    context.Set<ResFenretix>().Add(e);
                    // The debug write happens before SaveChanges, so a failed save still leaves its
                    // statement in the file; a failed debug write does not stop the insert.
                    try
                    {
                        LogInsertDebug(context, e);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // Zero affected rows returns 0 without retrying.
                        if (context.SaveChanges() > 0)
                        {
                            return e.rsp_num.Value;
                        }

                        return 0;
                    }
                    catch (DbUpdateException) when (GetMaxRspNum(e.rsp_pac, context) >= e.rsp_num)
                    {
                        // The filter retries only when the stored maximum has reached this number,
                        // meaning another row took it. For example, max 5 gives 6; another insert
                        // stores 6 and this save fails; max now reads 6, so the next pass tries 7.
                        // Any other DbUpdateException propagates. Detaching lets the same instance
                        // be added again with the new number.
                        context.Entry(e).State = EntityState.Detached;
                    }
                }
            }
        }

        /// <summary>
        /// With no rows for the patient, Max gives null, which reads as 0, so the first number is
        /// 1.
        /// </summary>
        private int GetMaxRspNum(int? rspPac, ResFenretixDb context)
        {
            return context.Set<ResFenretix>()
                         .Where(r => r.rsp_pac == rspPac)
                         .Max(r => r.rsp_num) ?? 0;
        }

        /// <summary>
        /// Find looks the row up by its key values rspPac and rspNum, and the time is reset to now
        /// on every update. Returns false when no row matches, or on any exception, which is
        /// swallowed.
        /// </summary>
        public bool SetStatus(int rspPac, int rspNum, string status, string mensagem, int? idNwaEnvio, int? idNwaRetorno)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<ResFenretixDb>();


                try
                {
                    var resFenretix = context.Set<ResFenretix>().Find(rspPac, rspNum);
                    if (resFenretix != null)
                    {
                        resFenretix.rsp_dthr = DateTime.Now;
                        resFenretix.rsp_status = status;
                        resFenretix.rsp_mensagem = mensagem;
                        resFenretix.rsp_nwa_id_envio = idNwaEnvio;
                        resFenretix.rsp_nwa_id_retorno = idNwaRetorno;
                        context.SaveChanges();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }



    }
}
