/*
 * Runs the resultado worker host and checks the envelopes it writes for the LAB and IMG pipelines.
 * Envelope returns the 'J' file of the row with the given osm number and perfil in status G, or
 * null while there is none yet.
 */
using Microsoft.Data.SqlClient;

namespace Backend.Tests;

[Collection("standins")]
public class ResultadoJobTests
{
    private readonly StandIns _s;

    public ResultadoJobTests(StandIns s) => _s = s;

    private string Envelope(int osmNum, string perfil) => _s.Texto(
        "SELECT a.ap_arquivo FROM res_fenretix r JOIN arquivo_fenretix a ON a.ap_rsp_pac = r.rsp_pac AND a.ap_rsp_num = r.rsp_num AND a.ap_tipo = 'J' WHERE r.rsp_osm_num = @osm AND r.rsp_perfil = @perfil AND r.rsp_status = 'G'",
        new SqlParameter("@osm", osmNum), new SqlParameter("@perfil", perfil));

    [Fact]
    public void PipelinesLabEImg_CriamResultadosG_EReprocessamRegistroR()
    {
        // A stale 'J' file "antigo" for pac 1, rsp_num 2; the worker must replace it instead of
        // adding a second file.
        _s.Banco.Execute("INSERT INTO arquivo_fenretix (ap_rsp_pac, ap_rsp_num, ap_tipo, ap_arquivo) VALUES (1, 2, 'J', 'antigo')");

        // Osm 102 counts as done only once its envelope differs from "antigo", which shows that
        // reprocessing happened.
        StandIns.RodarAte(worker_resultado.Program.CriarHost([]),
            () => Envelope(100, "L") != null && Envelope(101, "I") != null && Envelope(102, "L") is string j && j != "antigo");

        var lab = Envelope(100, "L");
        Assert.Contains("HEMOGRAMA", lab);
        Assert.Contains("\"idAtendimentoSistemaOrigem\": \"1100\"", lab);
        // No field of the lab envelope may be written with a null value.
        Assert.DoesNotContain(": null", lab);
        Assert.Contains("Radiografia de torax", Envelope(101, "I"));
        Assert.Equal(1, _s.Contar("SELECT COUNT(*) FROM res_fenretix WHERE rsp_osm_num = 102"));
        Assert.Equal(1, _s.Contar("SELECT COUNT(*) FROM arquivo_fenretix WHERE ap_rsp_pac = 1 AND ap_rsp_num = 2"));
        Assert.Contains("HEMOGRAMA", Envelope(102, "L"));
    }
}
