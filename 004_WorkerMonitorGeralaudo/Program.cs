/*
 * Builds and runs the monitor host. After Conexao loads its values, only ResFenretixDb is
 * connected, to SQL Server or Oracle according to the configured type. MonitorOptions is bound
 * from the host configuration, and the repository factory, ResFenretixService and the Worker are
 * registered.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Worker_Monitor_Geralaudo.Context;
using Worker_Monitor_Geralaudo.Entity;
using Worker_Monitor_Geralaudo.Interface;
using Worker_Monitor_Geralaudo.Services;

namespace Worker_Monitor_Geralaudo
{
    public static class Program
    {
        public static void Main(string[] args) => CriarHost(args).Run();

        /// <summary>
        /// Reads the INI first, then registers ResFenretixDb on the database named by
        /// workerresultadolaudo:tipoBanco, MonitorOptions, the repository factory and the Worker.
        /// </summary>
        public static IHost CriarHost(string[] args)
        {
            // This must precede reading tipoBanco and building ResFenretixDb, since the lambda
            // below reads Conexao's server, database and account fields.
            Conexao.CarregarVariaveis();
            var tipoBanco = GerenciadorConfiguracoes.AppSetting["workerresultadolaudo:tipoBanco"];

            var builder = Host.CreateApplicationBuilder(args);
            builder.Services.AddDbContext<ResFenretixDb>(o =>
            {
                // Matching is trimmed and ignores case, with MSSQL as an alias of SQLSERVER.
                // Anything else, null included, throws NotSupportedException when the context's
                // options are first built.
                switch (tipoBanco?.Trim().ToUpperInvariant())
                {
                    case "SQLSERVER":
                    case "MSSQL":
                        o.UseSqlServer(new SqlConnectionStringBuilder
                        {
                            DataSource = Conexao.ServerName,
                            InitialCatalog = Conexao.Database,
                            UserID = Conexao.UserName,
                            Password = Conexao.Password,
                            TrustServerCertificate = true
                        }.ConnectionString);
                        break;
                    case "ORACLE":
                        o.UseOracle($"User Id={Conexao.UserName};Password={Conexao.Password};Data Source={Conexao.ServerName}");
                        break;
                    default:
                        throw new NotSupportedException($"Banco '{tipoBanco}' não suportado. Use 'SqlServer' ou 'Oracle'.");
                }
            });

            // These values are read through builder.Configuration from the MonitorOptions section,
            // not through GerenciadorConfiguracoes as tipoBanco is.
            builder.Services.Configure<MonitorOptions>(builder.Configuration.GetSection("MonitorOptions"));
            builder.Services.AddSingleton<IReprocessamentoRepositoryFactory, ReprocessamentoRepositoryFactory>();
            builder.Services.AddSingleton<IResFenretixService, ResFenretixService>();
            builder.Services.AddHostedService<Worker>();

            return builder.Build();
        }
    }
}
