/*
 * Resolves the geralaudo worker's services from its host's container without starting the host.
 * LogGlServices adds rows to log_gl. IFhirService authenticates with the API from the fixture,
 * picks a template by name, executes it, and sets rsp_status on the matching res_fenretix row: P
 * when the call succeeds, E when it is refused. Rows use rsp_pac 31 to 33 with osm 1/91 and perfil
 * 'I'.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using worker_resultado_geralaudo.Entity;
using worker_resultado_geralaudo.Services;

namespace Backend.Tests;

[Collection("standins")]
public class GeraLaudoTests
{
    /// <summary>
    /// Payload for ExecutaTemplate: the variables object with a CPF, uuid1 "g1", no exams and a
    /// base64 PDF field.
    /// </summary>
    private const string Envelope = """{"variables":{"cpfPaciente":"12345678909","uuid1":"g1","exames":[],"conteudoPdfBase64":"JVBERi0xLjQK"}}""";
    private readonly StandIns _s;

    public GeraLaudoTests(StandIns s) => _s = s;

    private string Status(int pac) => _s.Texto("SELECT rsp_status FROM res_fenretix WHERE rsp_pac = @pac", new SqlParameter("@pac", pac));

    private void InserirResultado(int pac) =>
        _s.Banco.Execute("INSERT INTO res_fenretix (rsp_pac, rsp_num, rsp_osm_serie, rsp_osm_num, rsp_status, rsp_perfil) VALUES (@pac, 1, 1, 91, 'V', 'I')", new SqlParameter("@pac", pac));

    [Fact]
    public void InserirRegistro_GravaPedidoDeImpressaoComIdMaxMaisUm()
    {
        using var host = exemplo_geralaudo.Program.CriarHost([]);
        // ISNULL turns an empty log_gl into 0, so the first expected id is then 1.
        var maximo = _s.Contar("SELECT ISNULL(MAX(log_gl_id), 0) FROM log_gl");

        var id = host.Services.GetRequiredService<LogGlServices>()
            .InserirRegistro(new ParametrosGeraLaudo { Osmnum = 101, Osmserie = 1, Rspnum = 5, RclDthr = DateTime.Now });

        Assert.Equal(maximo + 1, id);
        // Osmnum 101, Osmserie 1 and Rspnum 5 appear in that order, separated by semicolons.
        Assert.Equal("RESFENRETIX OS: 101;1;5", _s.Texto("SELECT log_gl_mensagem FROM log_gl WHERE log_gl_id = @id", new SqlParameter("@id", id)));
    }

    [Fact]
    public void FhirService_AutenticaAchaOTemplateEnviaEMarcaP()
    {
        InserirResultado(31);
        using var host = exemplo_geralaudo.Program.CriarHost([]);
        var fhir = host.Services.GetRequiredService<IFhirService>();

        fhir.AutenticarAsync().GetAwaiter().GetResult();
        Assert.True(fhir.Autenticar());
        // The template id is the one whose name is "LAUDO_IMAGEM" in the list the API returns; the
        // reply must echo it.
        var idTemplate = fhir.RetornaIdTemplate(fhir.BuscaTemplates(), "LAUDO_IMAGEM");
        var resposta = fhir.ExecutaTemplate(31, 1, 91, 1, Envelope, idTemplate);

        Assert.Contains(idTemplate, resposta);
        Assert.Equal("P", Status(31));
    }

    [Fact]
    public void ApiRecusa_TokenDesconhecidoCorpoVazioEChaveErrada()
    {
        InserirResultado(32);
        InserirResultado(33);
        using var host = exemplo_geralaudo.Program.CriarHost([]);
        var fhir = host.Services.GetRequiredService<IFhirService>();
        fhir.AutenticarAsync().GetAwaiter().GetResult();

        // A refused call is expected to return an empty string and to move the row to E.
        Assert.Equal("", fhir.ExecutaTemplate(32, 1, 91, 1, Envelope, "tpl-laudo-imagem"));
        Assert.Equal("E", Status(32));

        Assert.True(fhir.Autenticar());
        // Autenticar runs again first, so the empty payload is the only cause of this refusal.
        Assert.Equal("", fhir.ExecutaTemplate(33, 1, 91, 1, "", "tpl-laudo-imagem"));
        Assert.Equal("E", Status(33));

        // Config is changed on this host's service only, so a wrong key makes Autenticar return
        // false without affecting other hosts.
        fhir.Config.key = "chave-errada";
        Assert.False(fhir.Autenticar());
    }
}
