/*
 * Two send operations that each return a bool: a signed report as JSON with its order serie and
 * number, and a structured report object.
 */
using worker_resultado.Modelo;

namespace worker_resultado.Services
{
    public interface IFenretixConnectService
    {
        bool EnviarLaudoAssinado(string jsonLaudoAssinado, short? osmSerie, int? osmNumero);
        bool EnviarLaudoEstruturado(LaudoEstruturadoEnvio laudoEstruturadoEnvio);
    }
}
