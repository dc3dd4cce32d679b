// Test helper: starts the SQL Server stand-in and the health plan API stand-in once for the tests
// that run the worker programs, points the workers' INI at the first and the database's
// URL_GENERICA row at the second, and runs a worker host until a condition holds.
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Hosting;

namespace Backend.Tests;

public sealed class StandIns : IDisposable
{
    public SqlServerStandInHost Banco { get; } = new();
    public FhirApiStandInHost Api { get; } = new();

    public StandIns()
    {
        TestConfig.EscreverIni(Banco.Port);
        Banco.Execute("UPDATE pin SET pin_valor = @url WHERE pin_config = 'URL_GENERICA'", new SqlParameter("@url", Api.BaseUrl));
    }

    public string Texto(string sql, params SqlParameter[] parametros) => Banco.Scalar(sql, parametros)?.ToString();

    public int Contar(string sql, params SqlParameter[] parametros) => Convert.ToInt32(Banco.Scalar(sql, parametros));

    /// <summary>Starts the host, waits up to 90 seconds for the condition, then stops the host.</summary>
    public static void RodarAte(IHost host, Func<bool> pronto)
    {
        using (host)
        {
            host.Start();
            try
            {
                var limite = DateTime.Now.AddSeconds(90);
                while (!pronto())
                {
                    if (DateTime.Now > limite) throw new TimeoutException("o worker não chegou ao estado esperado");
                    Thread.Sleep(500);
                }
            }
            finally
            {
                host.StopAsync().GetAwaiter().GetResult();
            }
        }
    }

    public void Dispose()
    {
        Api.Dispose();
        Banco.Dispose();
    }
}

[CollectionDefinition("standins")]
public class StandInsCollection : ICollectionFixture<StandIns>
{
}
