/*
 * Declares logging operations. GerarNwa returns an int id for one description/content pair.
 * GerarLwl takes two such int ids. GerarLogs takes two description/content pairs together with the
 * remaining GerarLwl parameters.
 */
namespace worker_resultado_envio.Interface;

public interface ILogNwaLwlService
{
    int getIdNwa(string tipoId);
    bool GerarLogs(string descricaoEnvio, string conteudoEnvio, string descricaoRetorno, string conteudoRetorno, string url, string nomeMetodo, short? osmSerie, int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao);
    int GerarNwa(string descricao, string conteudo);
    int GerarProximoId(string cntTipo, int cntSerie);
    bool GerarLwl(string url, string nomeMetodo, int nwaIdEnvio, int nwaIdRetorno, short? osmSerie, int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao);
}
