/*
 * Talks to a remote FHIR template API over a shared HttpClient, blocking on each send.
 * AutenticarAsync loads the connection settings once into the cfg instance. Autenticar posts them
 * to the auth route and keeps the returned access token. The template calls read cfg.url and that
 * token, so they depend on both having run first. A typical pass lists templates, picks an id by
 * name with RetornaIdTemplate, and then either fetches that template's variables or executes it
 * with an envelope JSON; ExecutaTemplate also writes the exchange through the log service and, on
 * success, a ResFenretix row.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using worker_resultado.Entity;
using worker_resultado.Interface;
using worker_resultado.Modelo;


namespace worker_resultado.Services
{
    public class FhirService : IFhirService
    {
        private readonly ILogger<FhirService> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Set only when Autenticar succeeds, and sent as the bearer token by every template call;
        /// a failed login leaves the previous value, or null, in place.
        /// </summary>
        private string? accessToken;

        private readonly HttpClient _httpClient;

        private readonly Autenticacao cfg = new Autenticacao();
        /// <summary>
        /// _cfgLoaded and _cfgLock together make concurrent AutenticarAsync calls share one
        /// successful load per instance.
        /// </summary>
        private bool _cfgLoaded = false;
        private readonly SemaphoreSlim _cfgLock = new(1, 1);

        private readonly ILogNwaLwlService _logNwaLwlService;
        private readonly IResFenretixService _resFenretixService;

        public FhirService(ILogger<FhirService> logger, IServiceScopeFactory serviceScopeFactory, HttpClient httpClient, ILogNwaLwlService logNwaLwlService,
                            IResFenretixService resFenretixService)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _httpClient = httpClient;
            _logNwaLwlService = logNwaLwlService;
            _resFenretixService = resFenretixService;
        }

        public Autenticacao Config => cfg;

        public async Task<Autenticacao> AutenticarAsync()
        {
            if (_cfgLoaded) return cfg;

            await _cfgLock.WaitAsync();
            try
            {
                // Checked again under the lock because another caller may have finished loading
                // while this one waited. If loading throws, the flag stays false and the finally
                // still releases the lock, so a later call tries again.
                if (_cfgLoaded) return cfg;

                _logger.LogInformation("login");
                var consultas = new FenretixConnect();
                // The shared cfg instance is handed to the loader, and Config, Autenticar and the
                // template calls all read this same object.
                await consultas.LoadConfigAsync(_serviceScopeFactory, "RESFENRETIX", cfg);

                _cfgLoaded = true;
                return Config;
            }
            finally
            {
                _cfgLock.Release();
            }
        }

        public bool Autenticar()
        {
            _logger.LogInformation("login");
            // The request body comes from a copy of cfg made by a JSON round trip, so it carries
            // what System.Text.Json writes for cfg's public properties.
            var jsonSerialize = System.Text.Json.JsonSerializer.Serialize(cfg);

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var cfg1 = System.Text.Json.JsonSerializer.Deserialize<Autenticacao>(jsonSerialize, options);

            var jsonPayload = System.Text.Json.JsonSerializer.Serialize(cfg1);
            // new Uri below runs before the try, so a malformed cfg.url throws UriFormatException
            // to the caller rather than returning false.
            var rotaChamada = cfg.url + "/api/v1/auth";
            var requestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(rotaChamada),
                Content = new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json"),
            };
            requestMessage.Headers.Add("x-api-key", cfg.key);
            try
            {
                var response = _httpClient.Send(requestMessage);
                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation($"Conectado com sucesso para: {rotaChamada}");
                    using var doc_json = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result);
                    // Only HttpRequestException is caught, so a success body that is not JSON, or
                    // that lacks access_token, throws JsonException or KeyNotFoundException out of
                    // this method.
                    accessToken = doc_json.RootElement.GetProperty("access_token").GetString();
                    return true;
                }
                else
                {
                    var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseContent}");
                    return false;
                }
            }
            catch (HttpRequestException e)
            {
                _logger.LogError("Erro na requisição HTTP: " + e.Message);
                return false;
            }
        }

        public string BuscaTemplates()
        {
            var rotaChamada = cfg.url + "/api/v1/fhir/templates";
            var requestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(rotaChamada),
            };
            requestMessage.Headers.Add("Authorization", $"Bearer {accessToken}");
            try
            {
                var response = _httpClient.Send(requestMessage);
                if (response.IsSuccessStatusCode)
                {

                    _logger.LogInformation($"Templates recuperados com sucesso para: {rotaChamada}");

                    string content = response.Content.ReadAsStringAsync().Result;
                    return content;
                }
                else
                {
                    var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseContent}");
                    // Callers get an empty string both for a non-success status and for a
                    // transport error; other exceptions propagate.
                    return "";
                }
            }
            catch (HttpRequestException e)
            {
                _logger.LogError("Erro na requisição HTTP: " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Expects a root object with a templates array whose entries have string name and id
        /// fields. The first name equal to templateName, ignoring case, wins; e.g. "laudo" matches
        /// "LAUDO". Returns null when nothing matches. An empty jsonTemplate, which BuscaTemplates
        /// returns on failure, makes JsonDocument.Parse throw.
        /// </summary>
        public string RetornaIdTemplate(string jsonTemplate, string templateName)
        {
            string? variavelId = null;
            using var doc = JsonDocument.Parse(jsonTemplate);

            var templates = doc.RootElement.GetProperty("templates");
            foreach (var template in templates.EnumerateArray())
            {
                var nameProp = template.GetProperty("name").GetString();
                if (string.Equals(nameProp, templateName, StringComparison.OrdinalIgnoreCase))
                {
                    variavelId = template.GetProperty("id").GetString();
                    break;
                }
            }

            return variavelId;
        }

        public string BuscaVariaveisTemplates(string idTemplate)
        {
            // idTemplate goes into the path exactly as passed.
            var rotaChamada = cfg.url + "/api/v1/fhir/templates/" + idTemplate + "/variables";
            var requestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(rotaChamada),
            };
            requestMessage.Headers.Add("Authorization", $"Bearer {accessToken}");
            try
            {
                var response = _httpClient.Send(requestMessage);
                if (response.IsSuccessStatusCode)
                {

                    _logger.LogInformation($"Templates recuperados com sucesso para: {rotaChamada}");

                    string content = response.Content.ReadAsStringAsync().Result;
                    return content;
                }
                else
                {
                    var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseContent}");
                    return "";
                }
            }
            catch (HttpRequestException e)
            {
                _logger.LogError("Erro na requisição HTTP: " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// On success it logs the exchange and records a ResFenretix row; on failure it logs only;
        /// every failure path returns "".
        /// </summary>
        public string ExecutaTemplate(Int32 pac_reg, Int16? OsmSerie, Int32 OsmNum, string envelopeJson, string idTemplate)
        {
            _logger.LogInformation("Enviando laudo assinado. Série: {serie}, Número: {numero}", OsmSerie, OsmNum);

            // envelopeJson is posted as is, with no parsing or validation here.
            var rotaChamada = cfg.url + "/api/v1/fhir/templates/" + idTemplate + "/execute";
            var content = new StringContent(envelopeJson, Encoding.UTF8, "application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, rotaChamada)
            {
                Content = content
            };
            request.Headers.Add("Authorization", $"Bearer {accessToken}");
            try
            {
                var response = _httpClient.Send(request);
                string msgEnvio = "Conectando";
                // Takes the first x-debug-id header value, or null when the response has none, and
                // passes it to the log on both outcomes.
                string idDebug = response.Headers.TryGetValues("x-debug-id", out var debugValues) ? debugValues.FirstOrDefault() : null;
                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation($"Templates recuperados com sucesso para: {rotaChamada}");
                    string content1 = response.Content.ReadAsStringAsync().Result;

                    // The response body is read again here for the log. If the log write fails,
                    // gerarNwaLwl only logs the error, so the ResFenretix row is still added.
                    gerarNwaLwl(msgEnvio, envelopeJson, "PLASERV RESULTADO LABORATÓRIO - RETORNO", response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), rotaChamada, "INTEGRACAO FENRETIX WORKER RESULTADO LABORATÓRIO",
                        OsmSerie, OsmNum, "SUCESSO", "S", idDebug, "FENRETIX");

                    // Runs after gerarNwaLwl, so the envio and retorno ids are fetched only once
                    // the log call has been made. An exception from AddItem or getIdNwa is not an
                    // HttpRequestException and propagates.
                    _resFenretixService.AddItem(new ResFenretix
                    {
                        rsp_pac = pac_reg,
                        rsp_osm_serie = OsmSerie,
                        rsp_osm_num = OsmNum,
                        rsp_mensagem = "SUCESSO",
                        rsp_usr_login = "ALNORA",
                        rsp_nwa_id_envio = _logNwaLwlService.getIdNwa("E"),
                        rsp_nwa_id_retorno = _logNwaLwlService.getIdNwa("R"),
                        rsp_perfil = "L",
                        rsp_status = "P",
                    });

                    return content1;
                }
                else
                {
                    var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseContent}");
                    // Failures are logged with status F, but no ResFenretix row is written; a
                    // thrown HttpRequestException writes neither.
                    gerarNwaLwl(msgEnvio, envelopeJson, "PLASERV RESULTADO LABORATÓRIO - RETORNO", response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), rotaChamada, "INTEGRACAO FENRETIX WORKER RESULTADO LABORATÓRIO",
                        OsmSerie, OsmNum, "FALHA", "F", idDebug, "FENRETIX");
                    return "";
                }
            }
            catch (HttpRequestException e)
            {
                _logger.LogError("Erro na requisição HTTP: " + e.Message);
                return "";
            }
        }


        /// <summary>
        /// Wraps the log service so that any exception from it is caught and logged, keeping
        /// ExecutaTemplate's result independent of whether logging succeeded.
        /// </summary>
        private void gerarNwaLwl(string descricaoEnvio, string conteudoEnvio, string descricaoRetorno, string conteudoRetorno, string url, string nomeMetodo,
            Int16? osmSerie, Int32? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao)
        {

            try
            {
                // A null series or number is sent as 0; e.g. a null OsmSerie is logged as series
                // 0.
                _logNwaLwlService.GerarLogs(descricaoEnvio, conteudoEnvio, descricaoRetorno, conteudoRetorno, url,
                   nomeMetodo, osmSerie ?? 0, osmNumero ?? 0, mensagem, status, idDebug, b2bPadrao);

                _logger.LogInformation("NWA e LWL inseridos com sucesso. Descrição: " + nomeMetodo);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Erro ao inserir NWA e LWL. Descrição: {nomeMetodo}, Exceção: {ex.Message}");
            }
        }
    }
}
