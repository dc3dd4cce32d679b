/*
 * Declares sync and async authentication, with the resulting Autenticacao exposed as Config, plus
 * template listing, template id lookup by name, variable retrieval and template execution for a
 * patient order using an envelope JSON.
 */
using System.Threading.Tasks;
using worker_resultado.Modelo;
using worker_resultado.Services;

namespace worker_resultado.Interface
{
    public interface IFhirService
    {
        Task<Autenticacao> AutenticarAsync();
        Autenticacao? Config { get; }
        bool Autenticar();
        string BuscaTemplates();
        string RetornaIdTemplate(string jsonTemplate, string templateName);
        string BuscaVariaveisTemplates(string idTemplate);
        string ExecutaTemplate(int pac_reg, short? OsmSerie, int OsmNum, string envelopeJson, string idTemplate);
    }
}
