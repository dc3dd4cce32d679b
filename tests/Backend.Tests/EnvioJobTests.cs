/*
 * Runs the envio worker host against the shared database and API fixture and checks how it handles
 * results in status V. InserirValidado seeds a result row with its two files. RodarAte runs the
 * host until a stop condition holds. The assertions then read back the status, the remaining
 * files, the nwa and lwl rows, and the request the API saved. The worker's types are reached
 * through the envio alias.
 */
extern alias envio;
using Microsoft.Data.SqlClient;

namespace Backend.Tests;

/// <summary>
/// Every class in this collection shares one StandIns instance, so rows stay in the database
/// between tests; each test keeps its own rsp_pac values apart (10 to 14 here).
/// </summary>
[Collection("standins")]
public class EnvioJobTests
{
    /// <summary>
    /// Fixed base64 text stored as the 'B' file; the first test expects it verbatim in the request
    /// sent to the API.
    /// </summary>
    private const string Pdf = "JVBERi0xLjQKJSVFT0YK";
    private readonly StandIns _s;

    public EnvioJobTests(StandIns s) => _s = s;

    /// <summary>
    /// Adds rsp_num 1 with osm 1/90 and perfil 'L', plus a 'J' file holding the JSON and a 'B' file
    /// holding Pdf, so Arquivos reads 2 until the worker deletes them.
    /// </summary>
    private void InserirValidado(int pac, string json, string status = "V")
    {
        _s.Banco.Execute("INSERT INTO res_fenretix (rsp_pac, rsp_num, rsp_osm_serie, rsp_osm_num, rsp_status, rsp_perfil) VALUES (@pac, 1, 1, 90, @status, 'L')",
            new SqlParameter("@pac", pac), new SqlParameter("@status", status));
        _s.Banco.Execute("INSERT INTO arquivo_fenretix (ap_rsp_pac, ap_rsp_num, ap_tipo, ap_arquivo) VALUES (@pac, 1, 'J', @json), (@pac, 1, 'B', @pdf)",
            new SqlParameter("@pac", pac), new SqlParameter("@json", json), new SqlParameter("@pdf", Pdf));
    }

    private string Status(int pac) => _s.Texto("SELECT rsp_status FROM res_fenretix WHERE rsp_pac = @pac AND rsp_num = 1", new SqlParameter("@pac", pac));

    private int Arquivos(int pac) => _s.Contar("SELECT COUNT(*) FROM arquivo_fenretix WHERE ap_rsp_pac = @pac", new SqlParameter("@pac", pac));

    [Fact]
    public void ResultadoValidado_EEnviadoComOPdf_GravaNwaLwl_VaiParaP_EApagaSeusArquivos()
    {
        InserirValidado(11, """{"variables":{"cpfPaciente":"12345678909","uuid1":"a1","exames":[{"codigoTuss":"40304361"}]}}""");
        // Row 14 in status G is a control: its two files must survive the run.
        InserirValidado(14, """{"variables":{}}""", "G");

        // Stops on success (files gone) or on failure (status E), so a failure doesn't wait out
        // the 90 seconds; the asserts tell the two apart.
        StandIns.RodarAte(envio::worker_resultado_envio.Program.CriarHost([]), () => Arquivos(11) == 0 || Status(11) == "E");

        Assert.Equal("P", Status(11));
        Assert.Equal(0, Arquivos(11));
        Assert.Equal(2, Arquivos(14));
        var envio = _s.Contar("SELECT rsp_nwa_id_envio FROM res_fenretix WHERE rsp_pac = 11");
        Assert.Contains("conteudoPdfBase64", _s.Texto("SELECT nwa_xml FROM nwa WHERE nwa_id = @id", new SqlParameter("@id", envio)));
        Assert.Equal(1, _s.Contar("SELECT COUNT(*) FROM lwl WHERE lwl_nwa_id_envio = @id", new SqlParameter("@id", envio)));
        // The API saves each request body in DataFolder; the only one holding uuid1 "a1" must
        // carry the Pdf text.
        var enviado = Directory.GetFiles(_s.Api.DataFolder).Select(File.ReadAllText).Single(t => t.Contains("a1"));
        Assert.Contains(Pdf, enviado);
    }

    [Fact]
    public void RespostaDeErroMarcaE_EJsonVazioEIgnorado()
    {
        // Row 10 has no "variables" object, row 12 has variables without a CPF, and row 13 has an
        // empty JSON file.
        InserirValidado(10, """{"uuid1":"sem-variables"}""");
        InserirValidado(12, """{"variables":{"uuid1":"sem-cpf","exames":[]}}""");
        InserirValidado(13, "");

        // Waits only on row 12, because rows 10 and 13 are expected to stay V with both files, and
        // a condition on them would never change.
        StandIns.RodarAte(envio::worker_resultado_envio.Program.CriarHost([]), () => Status(12) != "V");

        Assert.Equal("V", Status(10));
        Assert.Equal("E", Status(12));
        Assert.Equal(2, Arquivos(12));
        Assert.Equal("V", Status(13));
        Assert.Equal(2, Arquivos(13));
    }
}
