/*
 * Implements IFenretixConnectService by taking a logger, a service scope factory, an HTTP client
 * and the NWA/LWL logging service through its constructor and keeping each in a read-only field,
 * with no other members that act on them.
 */
using worker_resultado_geralaudo.Interface;

namespace worker_resultado_geralaudo.Services
{
    public class FenretixConnectService : IFenretixConnectService
    {
        private readonly ILogger<FenretixConnectService> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly HttpClient _httpClient;
        private readonly ILogNwaLwlService _logNwaLwlService;

        public FenretixConnectService(ILogger<FenretixConnectService> logger, IServiceScopeFactory serviceScopeFactory, HttpClient httpClient, ILogNwaLwlService logNwaLwlService)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _httpClient = httpClient;
            _logNwaLwlService = logNwaLwlService;
        }
    }
}
