/*
 * Receives a logger, a scope factory, an HTTP client and the NWA/LWL logging service through its
 * constructor and keeps each in a read-only field; the class body declares no other members.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

using worker_resultado_envio.Interface;
using worker_resultado_envio.Entity;
using worker_resultado_envio.Entity.worker_resultado.Entity;
using worker_resultado_envio.Context;


namespace worker_resultado_envio.Services
{
    /// <summary>
    /// Holds the collaborators for Fenretix calls; the logger category is shared with
    /// LogNwaLwlService.
    /// </summary>
    public class FenretixConnectService : IFenretixConnectService
    {
        private readonly ILogger<FenretixConnectService> _logger;
        /// <summary>
        /// The scope factory lets this class open a short-lived DI scope per operation to resolve
        /// scoped DbContexts, the pattern the other services here follow.
        /// </summary>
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
