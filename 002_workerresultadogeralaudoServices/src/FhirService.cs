/*
 * Talks to a remote templates API over the shared HttpClient, using synchronous Send calls.
 * AutenticarAsync fills cfg once from the "RESFENRETIX" configuration. Autenticar then posts cfg
 * to the auth endpoint and keeps the returned access token. The template, variable and execute
 * calls send that token as a Bearer header, so the calls must run in that order. Template lookups
 * return the raw response body, and RetornaIdTemplate picks an id out of it by name.
 * ExecutaTemplate also records the request and response as NWA/LWL rows and sets the result status
 * through IResFenretixService. HTTP failures are logged and turned into false or an empty string,
 * not thrown.
 */
using System.Text.Json;
using worker_resultado.Entity;
using worker_resultado.Interface;
using worker_resultado.Modelo;

namespace worker_resultado_geralaudo.Services
{
    public class FhirService : IFhirService
    {
        private readonly ILogger<FhirService> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly HttpClient _httpClient;
        private readonly ILogNwaLwlService _logNwaLwlService;
        private readonly IResFenretixService _resFenretixService;
        private readonly IArquivoFenretixService _arquivoFenretixService;
        /// <summary>
        /// Set only by a successful Autenticar and sent as the Bearer token by every later API
        /// call; it is null until then.
        /// </summary>
        private string accessToken;
        /// <summary>
        /// Filled in place by LoadConfigAsync. Config and AutenticarAsync hand out this same
        /// instance, so callers see the loaded values.
        /// </summary>
        private readonly Autenticacao cfg = new();
        /// <summary>
        /// The lock and the flag together make the configuration load run at most once, even when
        /// callers arrive concurrently.
        /// </summary>
        private readonly SemaphoreSlim _cfgLock = new SemaphoreSlim(1, 1);
        private bool _cfgLoaded = false;

        public FhirService(ILogger<FhirService> logger, IServiceScopeFactory serviceScopeFactory, HttpClient httpClient, ILogNwaLwlService logNwaLwlService, IResFenretixService resFenretixService, IArquivoFenretixService arquivoFenretixService)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _httpClient = httpClient;
            _logNwaLwlService = logNwaLwlService;
            _resFenretixService = resFenretixService;
            _arquivoFenretixService = arquivoFenretixService;
        }

        public Autenticacao Config => cfg;

        /// <summary>
        /// Double-checked load. The first check skips the lock once loading has finished. The
        /// second check, inside the lock, stops a caller that waited from loading again after
        /// another caller already did.
        /// </summary>
        public async Task<Autenticacao> AutenticarAsync()
        {
            if (_cfgLoaded) return cfg;

            await _cfgLock.WaitAsync();
            try
            {
                if (_cfgLoaded) return cfg;

                _logger.LogInformation("login");

                var conn = new FenretixConnect();
                await conn.LoadConfigAsync(_serviceScopeFactory, "RESFENRETIX", cfg);

                // The flag is set only after LoadConfigAsync completes. If the load throws, the
                // flag stays false, the finally still releases the lock, and the next call tries
                // again.
                _cfgLoaded = true;
                return cfg;
            }
            finally
            {
                _cfgLock.Release();
            }
        }

        public bool Autenticar()
        {
            _logger.LogInformation("login");

            // The body is cfg serialized, read back into a fresh Autenticacao with
            // case-insensitive names, and serialized again. The result is what gets posted.
            string jsonData = JsonSerializer.Serialize(cfg);
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            Autenticacao autenticacao = JsonSerializer.Deserialize<Autenticacao>(jsonData, options);
            string jsonDataStr = JsonSerializer.Serialize(autenticacao);
            string url = cfg.url + "/api/v1/auth";

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Content = new StringContent(jsonDataStr, System.Text.Encoding.UTF8, "application/json")
            };

            // Auth uses the configured API key header. Only the later calls use the Bearer token.
            request.Headers.Add("x-api-key", cfg.key);

            try
            {
                HttpResponseMessage response = _httpClient.Send(request);

                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation("Conectado com sucesso para: " + url);

                    string responseData = response.Content.ReadAsStringAsync().Result;
                    using JsonDocument document = JsonDocument.Parse(responseData);
                    // A success response without "access_token", or one that is not JSON, throws
                    // from GetProperty or Parse. Only HttpRequestException is caught below, so
                    // such an exception reaches the caller.
                    accessToken = document.RootElement.GetProperty("access_token").GetString();

                    return true;
                }
                else
                {
                    string responseData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseData}");
                    return false;
                }
            }
            catch (HttpRequestException e)
            {
                _logger.LogError("Erro na requisição HTTP: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the raw JSON body, or "" on a non-success status or transport error.
        /// JsonDocument.Parse rejects empty input, so callers must check for "" before passing the
        /// result to RetornaIdTemplate.
        /// </summary>
        public string BuscaTemplates()
        {
            string url = cfg.url + "/api/v1/fhir/templates";

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url)
            };
            request.Headers.Add("Authorization", "Bearer " + accessToken);

            try
            {
                HttpResponseMessage response = _httpClient.Send(request);

                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation("Templates recuperados com sucesso para: " + url);

                    string responseData = response.Content.ReadAsStringAsync().Result;
                    return responseData;
                }
                else
                {
                    string responseData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseData}");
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
        /// Expects a root object with a "templates" array whose elements each have "name" and "id".
        /// It returns the id of the first name matching case-insensitively, or null when none
        /// matches. For example, with [{name:"Laudo",id:"a1"},{name:"LAUDO",id:"b2"}] and "laudo",
        /// it returns "a1".
        /// </summary>
        public string RetornaIdTemplate(string jsonTemplate, string templateName)
        {
            string templateId = null;

            using (JsonDocument document = JsonDocument.Parse(jsonTemplate))
            {
                JsonElement root = document.RootElement;
                JsonElement templates = root.GetProperty("templates");

                foreach (JsonElement template in templates.EnumerateArray())
                {
                    JsonElement nameProperty = template.GetProperty("name");
                    string name = nameProperty.GetString();

                    if (string.Equals(name, templateName, StringComparison.OrdinalIgnoreCase))
                    {
                        JsonElement idProperty = template.GetProperty("id");
                        templateId = idProperty.GetString();
                        break;
                    }
                }
            }

            return templateId;
        }

        /// <summary>
        /// Same request pattern as BuscaTemplates. idTemplate is placed into the path as given,
        /// with no escaping.
        /// </summary>
        public string BuscaVariaveisTemplates(string idTemplate)
        {
            string url = cfg.url + "/api/v1/fhir/templates/" + idTemplate + "/variables";

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url)
            };
            request.Headers.Add("Authorization", "Bearer " + accessToken);

            try
            {
                HttpResponseMessage response = _httpClient.Send(request);

                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation("Templates recuperados com sucesso para: " + url);

                    string responseData = response.Content.ReadAsStringAsync().Result;
                    return responseData;
                }
                else
                {
                    string responseData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseData}");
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
        /// Posts envelopeJson to the template's execute endpoint. On success it records the
        /// exchange with status "S" and sets the row to "P"/"SUCESSO". On a non-success status it
        /// records "F" and sets "E"/"ERRO". It returns the body, or "".
        /// </summary>
        public string ExecutaTemplate(int pac_reg, short? OsmSerie, int OsmNum, int rspNum, string envelopeJson, string idTemplate)
        {
            _logger.LogInformation("Enviando resultado laudo. Série: {serie}, Número: {numero}", OsmSerie, OsmNum);

            string url = cfg.url + "/api/v1/fhir/templates/" + idTemplate + "/execute";

            var jsonContent = new StringContent(envelopeJson, System.Text.Encoding.UTF8, "application/json");

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Content = jsonContent
            };
            request.Headers.Add("Authorization", "Bearer " + accessToken);

            try
            {
                HttpResponseMessage response = _httpClient.Send(request);
                var connect = "Enviando resultado laudo";
                // First value of the response's x-debug-id header, or null. It is stored in the
                // LWL row as the external debug id.
                var idebug = response.Headers.TryGetValues("x-debug-id", out var debugValues) ? debugValues.FirstOrDefault() : null;

                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation("Templates recuperados com sucesso para: " + url);

                    string responseData = response.Content.ReadAsStringAsync().Result;
                    // This must run before SetStatus. getIdNwa returns the NWA ids stored by the
                    // latest GerarLogs, so this call supplies the ids passed along below. If an
                    // NWA insert failed, its id is 0.
                    gerarNwaLwl(connect, envelopeJson, "PLASERV ENVIO RESULTADO LABORATÓRIO - RETORNO", response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), url, "INTEGRACAO FENRETIX WORKER ENVIO RESULTADO LABORATÓRIO", OsmSerie, OsmNum, "SUCESSO", "S", idebug, "FENRETIX");
                    _resFenretixService.SetStatus(pac_reg, rspNum, "P", "SUCESSO", _logNwaLwlService.getIdNwa("E"), _logNwaLwlService.getIdNwa("R"));
                    return responseData;
                }
                else
                {
                    string responseData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {responseData}");
                    gerarNwaLwl(connect, envelopeJson, "PLASERV RESULTADO LABORATÓRIO - RETORNO", response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), url, "INTEGRACAO FENRETIX WORKER RESULTADO LABORATÓRIO", OsmSerie, OsmNum, "FALHA", "F", idebug, "FENRETIX");
                    _resFenretixService.SetStatus(pac_reg, rspNum, "E", "ERRO", _logNwaLwlService.getIdNwa("E"), _logNwaLwlService.getIdNwa("R"));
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
        /// Null series or number become 0 before GerarLogs is called. Any exception is logged and
        /// swallowed. The success message is logged whenever GerarLogs returns without throwing,
        /// whatever bool it returns.
        /// </summary>
        private void gerarNwaLwl(string descricaoEnvio, string conteudoEnvio, string descricaoRetorno, string conteudoRetorno, string url, string nomeMetodo, short? osmSerie, int? osmNumero, string mensagem, string status, string idDebug, string b2bPadrao)
        {
            try
            {
                _logNwaLwlService.GerarLogs(
                    descricaoEnvio,
                    conteudoEnvio,
                    descricaoRetorno,
                    conteudoRetorno,
                    url,
                    nomeMetodo,
                    osmSerie ?? 0,
                    osmNumero ?? 0,
                    mensagem,
                    status,
                    idDebug,
                    b2bPadrao
                );

                _logger.LogInformation("NWA e LWL inseridos com sucesso. Descrição: " + nomeMetodo);
            }
            catch (Exception ex)
            {
                _logger.LogError("Erro ao inserir NWA e LWL. Descrição: " + nomeMetodo + ", Exceção: " + ex.Message);
            }
        }

    }
}
