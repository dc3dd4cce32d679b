using worker_resultado.Modelo;

namespace worker_resultado_geralaudo.Services
{
    /// <summary>
    /// The report worker's calls to the health plan's API, as FhirService implements them.
    /// </summary>
    public interface IFhirService
    {
        Task<Autenticacao> AutenticarAsync();
        Autenticacao Config { get; }
        bool Autenticar();
        string BuscaTemplates();
        string RetornaIdTemplate(string jsonTemplate, string templateName);
        string BuscaVariaveisTemplates(string idTemplate);
        string ExecutaTemplate(int pac_reg, short? OsmSerie, int OsmNum, int rspNum, string envelopeJson, string idTemplate);
    }
}
