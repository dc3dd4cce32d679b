/*
 * Builds and runs the host for the result worker. Conexao values are loaded first, and the
 * configured database type then picks SQL Server or Oracle for all eight DbContexts through one
 * shared options action. The HTTP client, the services, two result pipelines, their selector and
 * the Worker are registered as singletons or as the hosted service.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using worker_resultado.Context;
using worker_resultado.Context.worker_resultado.Entity;
using worker_resultado.Entity;
using worker_resultado.Interface;
using worker_resultado.Pipelines;
using worker_resultado.Services;
using WorkerIntegracao;

namespace worker_resultado
{
    public static class Program
    {
        public static void Main(string[] args) => CriarHost(args).Run();

        /// <summary>
        /// Reads the INI first, then registers every DbContext on the database named by
        /// WorkerResultadoLaudo:tipobanco, the services, both pipelines and the Worker.
        /// </summary>
        public static IHost CriarHost(string[] args)
        {
            // This has to come first, because both the tipobanco setting and the Conexao fields
            // read by Banco depend on it.
            Conexao.CarregarVariaveis();
            var tipoBanco = GerenciadorConfiguracoes.AppSetting["WorkerResultadoLaudo:tipobanco"];

            var builder = Host.CreateApplicationBuilder(args);
            void Banco(DbContextOptionsBuilder o)
            {
                // Case and surrounding spaces are ignored, so "oracle " selects Oracle, and MSSQL
                // is an alias of SQLSERVER. A null or any other value throws
                // NotSupportedException. Because this runs when a context's options are built, the
                // error shows up at the first use of a context.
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
                        // Only ServerName, UserName and Password reach Oracle; Conexao.Database is
                        // not part of this string.
                        o.UseOracle($"User Id={Conexao.UserName};Password={Conexao.Password};Data Source={Conexao.ServerName}");
                        break;
                    default:
                        throw new NotSupportedException($"Banco '{tipoBanco}' não suportado. Use 'SqlServer' ou 'Oracle'.");
                }
            }

            builder.Services.AddDbContext<DtoDb>(Banco);
            builder.Services.AddDbContext<FenretixConnectDb>(Banco);
            builder.Services.AddDbContext<IniDb>(Banco);
            builder.Services.AddDbContext<ResFenretixDb>(Banco);
            builder.Services.AddDbContext<ArquivoFenretixDb>(Banco);
            builder.Services.AddDbContext<NwaDb>(Banco);
            builder.Services.AddDbContext<CntDb>(Banco);
            builder.Services.AddDbContext<LwlDb>(Banco);

            builder.Services.AddSingleton<HttpClient>();
            builder.Services.AddSingleton<ILogNwaLwlService, LogNwaLwlService>();
            builder.Services.AddSingleton<IResFenretixService, ResFenretixService>();
            builder.Services.AddSingleton<IArquivoFenretixService, ArquivoFenretixService>();
            builder.Services.AddSingleton<IFhirService, FhirService>();
            // Both pipelines are registered under one interface. A consumer taking
            // IEnumerable<IResultadoPipeline> receives LaboratorioResultadoPipeline and then
            // ImagemResultadoPipeline, in this order. One asking for a single IResultadoPipeline
            // receives only the last, ImagemResultadoPipeline.
            builder.Services.AddSingleton<IResultadoPipeline, LaboratorioResultadoPipeline>();
            builder.Services.AddSingleton<IResultadoPipeline, ImagemResultadoPipeline>();
            builder.Services.AddSingleton<IPipelineSelectorService, PipelineSelectorService>();
            builder.Services.AddHostedService<Worker>();

            return builder.Build();
        }
    }
}
