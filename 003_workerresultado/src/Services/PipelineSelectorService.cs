/*
 * Chooses which registered result pipelines run, based on the comma-separated
 * WorkerResultadoLaudo:tiposDeResultadoProcessados setting. A missing or blank setting selects
 * every pipeline.
 */
using Microsoft.Extensions.Configuration;
using worker_resultado.Interface;

namespace worker_resultado.Services
{
    public class PipelineSelectorService : IPipelineSelectorService
    {
        private readonly IEnumerable<IResultadoPipeline> _pipelines;
        private readonly IConfiguration _config;

        public PipelineSelectorService(
            IEnumerable<IResultadoPipeline> pipelines,
            IConfiguration config)
        {
            _pipelines = pipelines;
            _config = config;
        }

        public IEnumerable<IResultadoPipeline> SelecionarPipelines()
        {
            var config = _config["WorkerResultadoLaudo:tiposDeResultadoProcessados"];

            if (string.IsNullOrWhiteSpace(config))
                return _pipelines;

            // For example, " abc,Def,,ABC" becomes {ABC, DEF}: empty entries and duplicates drop
            // out.
            var lista = config
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().ToUpperInvariant())
                .ToHashSet();

            // Codigo is compared exactly, so only upper-case codes can match. The filter is lazy
            // and runs when the result is enumerated; a list naming no pipeline yields an empty
            // sequence.
            return _pipelines.Where(p => lista.Contains(p.Codigo));
        }
    }
}
