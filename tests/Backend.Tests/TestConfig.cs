// Test helper: every worker reads appsettings.json from the current directory once
// (GerenciadorConfiguracoes) and the INI named there (Conexao). Before any test runs, this points the
// current directory at a temporary folder holding both, shared by the three worker programs.
using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

internal static class TestConfig
{
    public static readonly string Pasta = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Iniciar()
    {
        Directory.CreateDirectory(Pasta);
        File.WriteAllText(Path.Combine(Pasta, "appsettings.json"), """
            {
              "Logging": { "LogLevel": { "Default": "Information", "Microsoft.EntityFrameworkCore": "Warning" } },
              "WorkerResultadoLaudo": {
                "caminhoIniWindows": "workerresultadolaudo.ini",
                "tipobanco": "SqlServer",
                "tiposDeResultadoProcessados": "LAB,IMG",
                "IntervaloVerificacaoMinutos": "1",
                "TempoMaximoExecucaoMinutos": "1"
              }
            }
            """);
        EscreverIni(1);
        Directory.SetCurrentDirectory(Pasta);
    }

    /// <summary>Points the workers' INI at the SQL Server stand-in listening on the given port.</summary>
    public static void EscreverIni(int porta) =>
        File.WriteAllText(Path.Combine(Pasta, "workerresultadolaudo.ini"),
            $"[SMART]\nServerName=127.0.0.1,{porta}\nLogId=smart\nLogPass=smart\nELogPass=\nUserId=smart\nDataBase=smart\n");
}
