using worker_resultado_envio.Modelo;

namespace worker_resultado_envio.Interface;

public interface IFhirService
{
    /// <summary>
    /// Autentica as informações do método de envio, seja de forma sincrona e assincrona utilizando suas respectivas regras.
    /// </summary>
    /// <param name="asOsmCnv">Convenio no Fenretix</param>
    /// <param name="asRspPerfil">perfil do tipo de arquivo.</param>
    Task<Autenticacao> AutenticarAsync(string asOsmCnv, string asRspPerfil);

    /// <summary>
    /// Exposes the current authentication data for later calls.
    /// </summary>
    Autenticacao Config { get; }

    bool Autenticar();

    /// <summary>
    /// Busca os Templates dos perfis de envio na API e retorna em formato json
    /// </summary>
    string BuscaTemplates();

    /// <summary>
    /// Retorna o id do template
    /// </summary>
    string RetornaIdTemplate(string jsonTemplate, string templateName);

    /// <summary>
    /// Busca as variaveis do template correspondente
    /// </summary>
    string BuscaVariaveisTemplates(string idTemplate);

    /// <summary>
    /// Executa o template com as variaveis informadas
    /// </summary>
    string ExecutaTemplate(int pac_reg, short? OsmSerie, int OsmNum,  int rspNum, string envelopeJson, string idTemplate);

    /// <summary>
    /// Looks up the template id for a result file profile.
    /// </summary>
    string BuscaIdTemplate(string asRspPerfil);
}
