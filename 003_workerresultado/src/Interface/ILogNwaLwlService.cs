/*
 * GerarNwa returns an int id of the same type GerarLwl takes as nwaIdEnvio and nwaIdRetorno.
 * GerarLogs instead takes the send and return description/content pairs directly, together with
 * the remaining GerarLwl fields. GerarProximoId and getIdNwa also return ints.
 */
using worker_resultado.Services;

namespace worker_resultado.Interface
{
    public interface ILogNwaLwlService
    {
        int getIdNwa(string tipoId);

        bool GerarLogs(string descricaoEnvio, string conteudoEnvio, string descricaoRetorno, string conteudoRetorno,
                string url, string nomeMetodo, short? osmSerie, int? osmNumero, string mensagem, string status,
                string idDebug, string b2bPadrao );

        int GerarNwa(string descricao, string conteudo);

        int GerarProximoId(string cntTipo, int cntSerie);

        bool GerarLwl(string url, string nomeMetodo, int nwaIdEnvio, int nwaIdRetorno, short? osmSerie,
        int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao);
    }
}
