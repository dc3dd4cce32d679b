/*
 * Implements IReprocessamentoRepositoryFactory and keeps the injected MonitorOptions monitor in
 * _opt, so the current options can be read at any time.
 */
using Microsoft.Extensions.Options;

namespace Worker_Monitor_Geralaudo
{
    public class ReprocessamentoRepositoryFactory : IReprocessamentoRepositoryFactory
    {
        private readonly IOptionsMonitor<MonitorOptions> _opt;

        public ReprocessamentoRepositoryFactory(IOptionsMonitor<MonitorOptions> opt)
        {
            _opt = opt;
        }

    }
}
