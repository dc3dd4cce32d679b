/*
 * Supplies the IResultadoPipeline instances a caller should run.
 */
using System.Collections.Generic;

namespace worker_resultado.Interface
{
    public interface IPipelineSelectorService
    {
        IEnumerable<IResultadoPipeline> SelecionarPipelines();
    }
}
