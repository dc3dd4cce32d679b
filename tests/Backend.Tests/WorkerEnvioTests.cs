/*
 * Calls two members of the envio Worker directly, without a host. BuscaQuery chooses a query from
 * the tipobanco setting, and ValidarEConverterBase64 normalizes base64 text.
 */
extern alias envio;
using envio::worker_resultado_envio;
using envio::worker_resultado_envio.Modelo;

namespace Backend.Tests;

public class WorkerEnvioTests
{
    [Fact]
    public void BuscaQuery_EscolheAConsultaPeloTipoDeBanco()
    {
        var cfg = envio::WorkerIntegracao.GerenciadorConfiguracoes.AppSetting;
        // Null dependencies are enough here because only BuscaQuery is called on this instance.
        var worker = new Worker(null, null, null);
        try
        {
            Assert.Equal(Constantes.queryBuscaEnvioSQL(), worker.BuscaQuery());
            // Spaces and letter case are ignored when choosing the Oracle query; an empty value
            // and an unknown database throw different exceptions.
            cfg["workerresultadolaudo:tipobanco"] = " oracle ";
            Assert.Equal(Constantes.queryBuscaEnvioOracle(), worker.BuscaQuery());
            cfg["workerresultadolaudo:tipobanco"] = "";
            Assert.Throws<InvalidOperationException>(() => worker.BuscaQuery());
            cfg["workerresultadolaudo:tipobanco"] = "Db2";
            Assert.Throws<NotSupportedException>(() => worker.BuscaQuery());
        }
        finally
        {
            // AppSetting is shared by the whole process, so the TestConfig value SqlServer is put
            // back for later tests.
            cfg["workerresultadolaudo:tipobanco"] = "SqlServer";
        }
    }

    [Fact]
    public void ValidarEConverterBase64_LimpaConverteAlfabetoUrlEPreenche()
    {
        // " ab-c_ \n" is trimmed to five characters, '-' becomes '+' and '_' becomes '/', and
        // padding brings the length to 8.
        Assert.Equal("ab+c/===", Worker.ValidarEConverterBase64(" ab-c_ \n"));
        Assert.Equal("", Worker.ValidarEConverterBase64("   "));
    }
}
