/*
 * Posts signed and structured reports as JSON to an external HTTP endpoint and records each
 * exchange. For each send it loads url, path and key into a PConnect from a named configuration,
 * blocking until they load, builds an https URL and sends the request synchronously. Both the
 * request body and the response body are then stored through ILogNwaLwlService, marked S on
 * success or F on failure, together with the x-debug-id response header. The method returns
 * whether the response status was successful.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using worker_resultado.Context;
using worker_resultado.Entity;
using worker_resultado.Interface;
using worker_resultado.Modelo;

namespace worker_resultado.Services
{
    public class FenretixConnectService : IFenretixConnectService
    {
        private readonly ILogger<FenretixConnectService> _logger;

        /// <summary>
        /// Passed to PConnect.LoadConfigAsync so each call can read configuration through its own
        /// scope.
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

        /// <summary>
        /// Sends the given JSON unchanged; osmSerie and osmNumero only tag the log lines and the
        /// LWL record. Returns true only for a success status, and false for an error status or an
        /// HttpRequestException.
        /// </summary>
        public bool EnviarLaudoAssinado(string jsonLaudoAssinado, short? osmSerie, int? osmNumero)
        {
            _logger.LogInformation("Enviando laudo assinado. Série: {serie}, Número: {numero}", osmSerie, osmNumero);
            // A new PConnect is filled on every call, so endpoint settings are read again for each
            // send.
            PConnect dadosRespLaudoConexao = new PConnect();
            // Task.Run and Wait make the async config load synchronous. An exception thrown there
            // reaches the caller wrapped in AggregateException, because it happens outside the try
            // below.
            Task.Run(async () =>
                    {
                        await dadosRespLaudoConexao.LoadConfigAsync(_serviceScopeFactory, "laudo_assinado");
                    })
                .Wait();

            string urlCompleta = (dadosRespLaudoConexao.url.StartsWith("https://") ? "" : "https://") + dadosRespLaudoConexao.url + dadosRespLaudoConexao.path;


            var content = new StringContent(jsonLaudoAssinado, Encoding.UTF8, "application/json");

            

            // new Uri throws UriFormatException for a malformed URL; this is outside the try, so
            // it propagates to the caller.
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(urlCompleta),
                Content = content,
            };

            // The configured key is placed after Basic exactly as stored; no encoding is applied
            // here.
            request.Headers.Add("Authorization", "Basic " + dadosRespLaudoConexao.key);
            request.Headers.Add("User-Agent", "worker-laudos-smart");

            try
            {
                // Send blocks until the response arrives. Only HttpRequestException is caught
                // below, so a timeout's TaskCanceledException reaches the caller.
                HttpResponseMessage response = _httpClient.Send(request);

                var descricaoEnvio = "PCONNECT LAUDO ASSINADO - ENVIO";
                var conteudoEnvio = jsonLaudoAssinado;

                // Takes the first value of x-debug-id, or null when the header is absent; it is
                // stored in the LWL record.
                var debugIdHeader = response.Headers.TryGetValues("x-debug-id", out var debugIds) ? debugIds.FirstOrDefault() : null;

                if (response.IsSuccessStatusCode)
                {

                    _logger.LogInformation("Laudo " + osmSerie + "/" + osmNumero + " assinado enviado com sucesso para: " + urlCompleta);

                    // The exchange is stored only after the outcome is known. gerarNwaLwl swallows
                    // its own failures, so storing the log never changes the value returned.
                    gerarNwaLwl(
                        descricaoEnvio,
                        conteudoEnvio,
                        "PCONNECT LAUDO ASSINADO - RETORNO", 
                        response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), 
                        urlCompleta, 
                        "INTEGRACAO PCONNECT WORKER LAUDOS ASSINADO", 
                        osmSerie, 
                        osmNumero, 
                        "SUCESSO", 
                        "S",
                        debugIdHeader,
                        "PXCONNECT"
                        );
                    return true;
                }
                else
                {
                    // The error body goes both into this log line and into the stored response
                    // record.
                    var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao enviar laudo assinado {osmSerie}/{osmNumero}. Código de status: {response.StatusCode}, Resposta: {responseContent}");

                    gerarNwaLwl(
                        descricaoEnvio,
                        conteudoEnvio,
                        "PCONNECT LAUDO ASSINADO - RETORNO",
                        response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
                        urlCompleta,
                        "INTEGRACAO PCONNECT WORKER LAUDOS ASSINADO",
                        osmSerie,
                        osmNumero,
                        "FALHA",
                        "F",
                        debugIdHeader,
                        "PXCONNECT"
                        );

                    return false;
                }
            }
            catch (HttpRequestException e)
            {
                // A network-level failure returns false without writing any NWA or LWL record, so
                // no trace of the attempt is stored in the database.
                _logger.LogError("Erro na requisição HTTP: " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Wraps GerarLogs so that any exception is only logged. A missing serie or numero is
        /// stored as 0.
        /// </summary>
        private void gerarNwaLwl(string descricaoEnvio, string conteudoEnvio, string descricaoRetorno, string conteudoRetorno, string url, string nomeMetodo, short? osmSerie, int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao)
        {
            try
            {
                _logNwaLwlService.GerarLogs(descricaoEnvio, conteudoEnvio, descricaoRetorno, conteudoRetorno, url, nomeMetodo, osmSerie ?? 0, osmNumero ?? 0, mensagem, status, idDebug, b2bPadrao);
                _logger.LogInformation("NWA e LWL inseridos com sucesso. Descrição: " + nomeMetodo);
            }
            catch (Exception e)
            {
                _logger.LogError("Erro ao inserir NWA e LWL. Descrição: " + nomeMetodo + ", Exceção: " + e.Message);
            }
        }

        /// <summary>
        /// Serializes the object with Newtonsoft.Json and follows the same send-and-store path as
        /// EnviarLaudoAssinado. It differs in using the RESFENRETIX configuration and the method
        /// name POST PEP - Registro Clinico. Serie and numero come from atendimentoSerie and
        /// atendimentoNumero.
        /// </summary>
        public bool EnviarLaudoEstruturado(LaudoEstruturadoEnvio laudoEstruturadoEnvio)
        {
            string jsonLaudoEstruturado = JsonConvert.SerializeObject(laudoEstruturadoEnvio);
            _logger.LogInformation("Enviando laudo assinado. Série: {serie}, Número: {numero}", laudoEstruturadoEnvio.atendimentoSerie, laudoEstruturadoEnvio.atendimentoNumero);

            PConnect dadosRespLaudoConexao = new PConnect();
            Task.Run(async () =>
            {
                await dadosRespLaudoConexao.LoadConfigAsync(_serviceScopeFactory, "RESFENRETIX");
            })
            .Wait();

            // Builds the URL with the same https prefix and path concatenation rule as the
            // signed-report send.
            string urlCompleta = (dadosRespLaudoConexao.url.StartsWith("https://") ? "" : "https://") + dadosRespLaudoConexao.url + dadosRespLaudoConexao.path;

            var content = new StringContent(jsonLaudoEstruturado, Encoding.UTF8, "application/json");



            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(urlCompleta),
                Content = content,
            };

            request.Headers.Add("Authorization", "Basic " + dadosRespLaudoConexao.key);
            request.Headers.Add("User-Agent", "worker-laudos-smart");

            try
            {
                HttpResponseMessage response = _httpClient.Send(request);

                var descricaoEnvio = "PCONNECT LAUDO ESTRUTURADO - ENVIO";
                var conteudoEnvio = jsonLaudoEstruturado;

                // Null when the response has no x-debug-id header.
                var debugIdHeader = response.Headers.TryGetValues("x-debug-id", out var debugIds) ? debugIds.FirstOrDefault() : null;

                if (response.IsSuccessStatusCode)
                {

                    _logger.LogInformation("Laudo " + laudoEstruturadoEnvio.atendimentoSerie + "/" + laudoEstruturadoEnvio.atendimentoNumero + " assinado enviado com sucesso para: " + urlCompleta);

                    gerarNwaLwl(
                        descricaoEnvio,
                        conteudoEnvio,
                        "PCONNECT LAUDO ESTRUTURADO - RETORNO",
                        response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
                        urlCompleta,
                        "POST PEP - Registro Clinico",
                        laudoEstruturadoEnvio.atendimentoSerie,
                        laudoEstruturadoEnvio.atendimentoNumero,
                        "SUCESSO", "S",
                        debugIdHeader,
                        "PXCONNECT"
                        );
                    return true;
                }
                else
                {
                    var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao enviar laudo assinado {laudoEstruturadoEnvio.atendimentoSerie}/{laudoEstruturadoEnvio.atendimentoNumero}. Código de status: {response.StatusCode}, Resposta: {responseContent}");

                    gerarNwaLwl(
                        descricaoEnvio,
                        conteudoEnvio,
                        "PCONNECT LAUDO ESTRUTURADO - RETORNO",
                        response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
                        urlCompleta,
                        "POST PEP - Registro Clinico",
                        laudoEstruturadoEnvio.atendimentoSerie,
                        laudoEstruturadoEnvio.atendimentoNumero,
                        "FALHA",
                        "F",
                        debugIdHeader,
                        "PXCONNECT"
                        );

                    return false;
                }
            }
            catch (HttpRequestException e)
            {
                _logger.LogError("Erro na requisição HTTP: " + e.Message);
                return false;
            }

        }
    }
}
