// Example of part 002: builds the report worker's services as its host would, then asks for one
// LOG_GL print request and sends one result envelope through FhirService.
// Run from this folder, with the stand-ins started (see the README):
//   dotnet run -- <rsp_pac> <osm_serie> <osm_num> <rsp_num>
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using worker_resultado.Context;
using worker_resultado.Context.worker_resultado.Entity;
using worker_resultado.Entity;
using worker_resultado.Interface;
using worker_resultado.Services;
using worker_resultado_geralaudo.Context;
using worker_resultado_geralaudo.Entity;
using worker_resultado_geralaudo.Services;
using IFhirService = worker_resultado_geralaudo.Services.IFhirService;
using FhirService = worker_resultado_geralaudo.Services.FhirService;

namespace exemplo_geralaudo
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var host = CriarHost(args);
            int pac = int.Parse(args[0]), osmNum = int.Parse(args[2]), rspNum = int.Parse(args[3]);
            short osmSerie = short.Parse(args[1]);

            var logGl = host.Services.GetRequiredService<LogGlServices>();
            var id = logGl.InserirRegistro(new ParametrosGeraLaudo { Osmnum = osmNum, Osmserie = osmSerie, Rspnum = rspNum, RclDthr = DateTime.Now });
            Console.WriteLine($"LOG_GL_ID {id}");

            var fhir = host.Services.GetRequiredService<IFhirService>();
            fhir.AutenticarAsync().GetAwaiter().GetResult();
            if (!fhir.Autenticar()) { Console.WriteLine("autenticação recusada"); return; }
            var idTemplate = fhir.RetornaIdTemplate(fhir.BuscaTemplates(), "LAUDO_IMAGEM");
            var envelope = File.ReadAllText("envelope.json");
            Console.WriteLine("resposta: " + fhir.ExecutaTemplate(pac, osmSerie, osmNum, rspNum, envelope, idTemplate));
        }

        /// <summary>
        /// Reads the INI named in appsettings.json, then registers the DbContexts on SQL Server and
        /// the services that LogGlServices and FhirService take.
        /// </summary>
        public static IHost CriarHost(string[] args)
        {
            Conexao.CarregarVariaveis();
            var conexao = new SqlConnectionStringBuilder
            {
                DataSource = Conexao.ServerName,
                InitialCatalog = Conexao.Database,
                UserID = Conexao.UserName,
                Password = Conexao.Password,
                TrustServerCertificate = true
            }.ConnectionString;

            var builder = Host.CreateApplicationBuilder(args);
            builder.Services.AddDbContext<LogGlDb>(o => o.UseSqlServer(conexao));
            builder.Services.AddDbContext<FenretixConnectDb>(o => o.UseSqlServer(conexao));
            builder.Services.AddDbContext<ResFenretixDb>(o => o.UseSqlServer(conexao));
            builder.Services.AddDbContext<NwaDb>(o => o.UseSqlServer(conexao));
            builder.Services.AddDbContext<CntDb>(o => o.UseSqlServer(conexao));
            builder.Services.AddDbContext<LwlDb>(o => o.UseSqlServer(conexao));
            builder.Services.AddSingleton<HttpClient>();
            builder.Services.AddSingleton<LogGlServices>();
            builder.Services.AddSingleton<ILogNwaLwlService, LogNwaLwlService>();
            builder.Services.AddSingleton<IResFenretixService, ResFenretixService>();
            builder.Services.AddSingleton<IArquivoFenretixService, ArquivoFenretixService>();
            builder.Services.AddSingleton<IFhirService, FhirService>();
            return builder.Build();
        }
    }
}
