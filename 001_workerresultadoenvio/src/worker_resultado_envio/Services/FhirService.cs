/*
 * Sends result envelopes to an external FHIR template API. AutenticarAsync loads connection
 * settings into cfg once, and Autenticar then logs in and stores the bearer token that
 * BuscaTemplates, BuscaVariaveisTemplates and ExecutaTemplate send. BuscaIdTemplate reads a
 * template id from the database, filtered by cfg.tp_versao, so it also needs the settings loaded
 * first. cfg, the loaded flag and the token live on the instance and are shared by every call.
 * ExecutaTemplate writes the request and response through the log service, sets the res_fenretix
 * status and, on success, deletes the file rows of that result.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Worker_Monitor_Geralaudo.Context;
using worker_resultado_envio.Entity;
using worker_resultado_envio.Interface;
using worker_resultado_envio.Modelo;

namespace worker_resultado_envio.Services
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
        /// This settings object is passed to LoadConfigAsync and then read for url, key and
        /// tp_versao by the request methods. Config exposes this same field.
        /// </summary>
        private readonly Autenticacao cfg = new Autenticacao();
        private readonly SemaphoreSlim _cfgLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Once this is true, AutenticarAsync returns cfg at once and ignores its arguments. The
        /// settings therefore stay those loaded for the first asOsmCnv and asRspPerfil given.
        /// </summary>
        private bool _cfgLoaded = false;
        /// <summary>
        /// Null until Autenticar succeeds. Each successful login overwrites it, and a failed login
        /// leaves the previous value in place.
        /// </summary>
        private string accessToken;
        public FhirService(
            ILogger<FhirService> logger,
            IServiceScopeFactory serviceScopeFactory,
            HttpClient httpClient,
            ILogNwaLwlService logNwaLwlService,
            IResFenretixService resFenretixService,
            IArquivoFenretixService arquivoFenretixService)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _httpClient = httpClient;
            _logNwaLwlService = logNwaLwlService;
            _resFenretixService = resFenretixService;
            _arquivoFenretixService = arquivoFenretixService;
        }

        public Autenticacao Config => cfg;
        public async Task<Autenticacao> AutenticarAsync(string asOsmCnv, string asRspPerfil)
        {
            // Fast path without the semaphore once the settings are loaded.
            if (_cfgLoaded) return cfg;

            await _cfgLock.WaitAsync();
            try
            {
                // Checked again inside the lock, so callers that queued while the first load ran
                // find the flag set here and return without a second load.
                if (_cfgLoaded) return cfg;
                
                _logger.LogInformation("login");
                var entityFenretixConnect = new FenretixConnect();

                // Prepara config em memória (URLs, paths, chave, grupo, códigos etc.)
                await entityFenretixConnect.LoadConfigAsync(_serviceScopeFactory, asOsmCnv, asRspPerfil, cfg);

                // Set only after the load finishes. If LoadConfigAsync throws, the flag stays
                // false and the next call tries again.
                _cfgLoaded = true;
                return cfg;
            }
            finally
            {
                // Released in finally so that a failed load does not leave the semaphore held and
                // every later caller waiting.
                _cfgLock.Release();
            }
        }
        
        /// <summary>
        /// Synchronous login: posts cfg as JSON to {url}/api/v1/auth with the x-api-key header and
        /// stores access_token from the reply. Returns false on a non-success status or an
        /// HttpRequestException. A reply without access_token, or with invalid JSON, throws
        /// instead, since only HttpRequestException is caught.
        /// </summary>
        public bool Autenticar()
        {
            _logger.LogInformation("login");
            
                //Monta json do envio
                var jsonLogin = JsonSerializer.Serialize(cfg);
           
            
             // Configurando o JSON de entrada e os dados do JSON de resposta
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true // Ignorar maiúsculas/minúsculas nos nomes de chave
            };

            // Desserializando o JSON de entrada
            var envelopeLogin = JsonSerializer.Deserialize<Autenticacao>(jsonLogin, options);
            var jsonEnvelopeLogin = JsonSerializer.Serialize(envelopeLogin);

            //Montando a requisição
            var endPoint = $"{cfg.url}/api/v1/auth";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri($"{endPoint}"),
                Content = new StringContent(jsonEnvelopeLogin, Encoding.UTF8, "application/json")
            };

            // Only the login call sends the API key. The later calls authenticate with the token
            // alone.
            request.Headers.Add("x-api-key", cfg.key);

            // Enviando a requisição
            try
            {
                // Send is the blocking HttpClient call, and the body is read with .Result, so the
                // calling thread waits for the whole exchange.
                var response = _httpClient.Send(request);

                if(response.IsSuccessStatusCode)
                {
                    _logger.LogInformation($"Conectado com sucesso para: {endPoint}");
                
                    var responseString = response.Content.ReadAsStringAsync().Result;

                    //Obtendo o access_token
                    using (JsonDocument doc = JsonDocument.Parse(responseString))
                    {
                        JsonElement root = doc.RootElement;
                        accessToken = root.GetProperty("access_token").GetString();
                    }
                    return true;
                }
                else
                {
                    var errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {errorContent}");

                    return false;
                }
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError($"Erro na requisição HTTP: {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// Returns the raw template list JSON, or an empty string on failure. An empty string
        /// passed on to RetornaIdTemplate makes JsonDocument.Parse throw.
        /// </summary>
        public string BuscaTemplates()
        {
            // Montando a requisição para o endpoint de Templates
            var endPoint = $"{cfg.url}/api/v1/fhir/templates";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri($"{endPoint}")
            };

            // Adicionando o access_token no cabeçalho Authorization
            request.Headers.Add("Authorization", $"Bearer {accessToken}");

            // Enviando a requisição
            try
            {
                var response = _httpClient.Send(request);

                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation($"Templates recuperados com sucesso para: {endPoint}");
                    
                    // Lendo o conteúdo da resposta
                    var responseString = response.Content.ReadAsStringAsync().Result;

                    return responseString;
                }
                else
                {
                    var errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {errorContent}");

                    return "";
                }
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError($"Erro na requisição HTTP: {ex.Message}");
                return "";
            }
        }

        /// <summary>
        /// Looks up the template id in the TemplateFenretix table for the profile and
        /// cfg.tp_versao. Profile 'L' becomes RESULTADO_LABORATORIO and 'I' becomes LAUDO_IMAGEM;
        /// any other value is matched as given. Returns an empty string, not null, when no row
        /// matches.
        /// </summary>
        public string BuscaIdTemplate(string asRspPerfil)
        {
            // A scope is created per call, so the context is disposed when the method returns.
            using var scope = _serviceScopeFactory.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<TemplateFenretixDb>();
            if (asRspPerfil == "L")
            {
                asRspPerfil = "RESULTADO_LABORATORIO";
            }
            else if (asRspPerfil == "I")
            {
                asRspPerfil = "LAUDO_IMAGEM";   //se for outro tipo de laudo de imagem, ver a tabela TEMPLATE_FENRETIX onde tem que ser vinculado uma nova rotina
            }
            // Buscar o template correspondente
            var idTemplate = context.TemplateFenretix
                .Where(t => t.TP_PIN_CONFIG == asRspPerfil
                         && t.TP_VERSAO == cfg.tp_versao)
                .Select(t => t.TP_TEMPLATE)
                .FirstOrDefault();

            return idTemplate ?? string.Empty;
        }

        /// <summary>
        /// Scans the templates array of a BuscaTemplates reply and returns the id of the first
        /// entry whose name matches ignoring case; for example, name "laudo_imagem" matches
        /// templateName "LAUDO_IMAGEM". Returns null when none match. A reply without templates, or
        /// an entry without name or id, throws KeyNotFoundException.
        /// </summary>
        public string RetornaIdTemplate(string jsonTemplate, string templateName)
        {
            string idTemplate = null;

            // Parse do JSON
            using (JsonDocument doc = JsonDocument.Parse(jsonTemplate))
            {
                JsonElement root = doc.RootElement;
                JsonElement templates = root.GetProperty("templates");

                foreach (JsonElement template in templates.EnumerateArray())
                {
                    string name = template.GetProperty("name").GetString();
                    if (string.Equals(name, templateName, StringComparison.OrdinalIgnoreCase))
                    {
                        idTemplate = template.GetProperty("id").GetString();
                        // Stops at the first match, so later entries with the same name are
                        // ignored.
                        break;
                    }
                }
            }

            return idTemplate;
        }
        /// <summary>
        /// Same request and error pattern as BuscaTemplates, for one template's variables.
        /// idTemplate goes into the path as given.
        /// </summary>
        public string BuscaVariaveisTemplates(string idTemplate)
        {
            // Montando a requisição para o endpoint de Templates
            var endPoint = $"{cfg.url}/api/v1/fhir/templates/{idTemplate}/variables";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri($"{endPoint}")
            };

            // Adicionando o access_token no cabeçalho Authorization
            request.Headers.Add("Authorization", $"Bearer {accessToken}");

            // Enviando a requisição
            try
            {
                var response = _httpClient.Send(request);

                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation($"Templates recuperados com sucesso para: {endPoint}");
                    
                    // Lendo o conteúdo da resposta
                    var responseString = response.Content.ReadAsStringAsync().Result;

                    return responseString;
                }
                else
                {
                    var errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {errorContent}");

                    return "";
                }
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError($"Erro na requisição HTTP: {ex.Message}");
                return "";
            }
        }

        /// <summary>
        /// Posts the envelope to the template's execute endpoint and records the outcome. pac_reg
        /// and rspNum are the key passed to SetStatus and DeleteItem, while OsmSerie and OsmNum are
        /// only logged. Returns the response body on success and an empty string on any failure.
        /// </summary>
        public string ExecutaTemplate(int pac_reg, short? OsmSerie, int OsmNum, int rspNum, string envelopeJson, string idTemplate)
        {
            _logger.LogInformation("Enviando resultado laudo. Série: {serie}, Número: {numero}", OsmSerie, OsmNum);

            var endPoint = $"{cfg.url}/api/v1/fhir/templates/{idTemplate}/execute";

            // Configurar o conteúdo da requisição
            var content = new StringContent(envelopeJson, Encoding.UTF8, "application/json");

           // Montando a requisição para o endpoint de Templates
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri($"{endPoint}"),
                Content = content
            };

            request.Headers.Add("Authorization", $"Bearer {accessToken}");

            // Enviando a requisição
            try
            {
                var response = _httpClient.Send(request);
                var descricaoEnvio = "Enviando resultado laudo";
                // Null when the reply has no x-debug-id header. The value goes into the log row on
                // either branch.
                var idDebug = GetHeaderValue(response, "x-debug-id");

                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation($"Templates recuperados com sucesso para: {endPoint}");
                    
                    // Lendo o conteúdo da resposta
                    var responseString = response.Content.ReadAsStringAsync().Result;

                    // Send buffers the response body by default, so reading the content again here
                    // returns the same text as responseString.
                    gerarNwaLwl(descricaoEnvio,
                        envelopeJson,
                        descricaoRetorno: "PLASERV ENVIO RESULTADO LABORATÓRIO - RETORNO",
                        conteudoRetorno: response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
                        url: endPoint,
                        nomeMetodo: "INTEGRACAO FENRETIX WORKER ENVIO RESULTADO LABORATÓRIO",
                        OsmSerie, OsmNum,
                        "SUCESSO",
                        "S",
                        idDebug,
                        b2bPadrao: "FENRETIX");

                    // Runs after gerarNwaLwl, which swallows its own errors, so the status is
                    // written even when the log write failed. The two ids come from getIdNwa with
                    // the keys 'E' and 'R'.
                    if (_resFenretixService.SetStatus(pac_reg, rspNum, "P", "Processado e enviado com sucesso",
                            _logNwaLwlService.getIdNwa("E"), _logNwaLwlService.getIdNwa("R")))
                    {
                        // File rows are removed only when the send and the status write both
                        // succeeded. The DeleteItem result is not checked.
                        _arquivoFenretixService.DeleteItem(pac_reg, rspNum);
                    }
                    else
                    {
                        _logger.LogInformation("Erro ao gravar status de processamento (RES_FENRETIX)");
                    }

                    return responseString;
                }
                else
                {
                    var errorContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    
                    _logger.LogError($"Falha ao conectar. Código de status: {response.StatusCode}, Resposta: {errorContent}");

                    gerarNwaLwl(descricaoEnvio,
                        envelopeJson,
                        descricaoRetorno: "PLASERV RESULTADO LABORATÓRIO - RETORNO",
                        conteudoRetorno: response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
                        url: endPoint,
                        nomeMetodo: "INTEGRACAO FENRETIX WORKER RESULTADO LABORATÓRIO",
                        OsmSerie, OsmNum,
                        "FALHA",
                        "F",
                        idDebug,
                        b2bPadrao: "FENRETIX");

                    // The file rows are kept on this path, so the stored contents remain after a
                    // failed send.
                    if (!_resFenretixService.SetStatus(pac_reg, rspNum, "E", "Erro no envio do resultado",
                            _logNwaLwlService.getIdNwa("E"), _logNwaLwlService.getIdNwa("R")))
                    {
                        _logger.LogInformation("Erro ao gravar status de processamento (RES_FENRETIX)");
                    }

                    return "";
                }
            }
            catch (HttpRequestException ex)
            {
                // A transport error leaves no log row and no status change, unlike a non-success
                // reply.
                _logger.LogError($"Erro na requisição HTTP: {ex.Message}");
                
                return "";
            }
        }

        /// <summary>
        /// Reads only the response headers, not the content headers. Returns the first value, or
        /// null when the header is absent.
        /// </summary>
        private static string GetHeaderValue(HttpResponseMessage response, string headerName)
        {
            if (response.Headers.TryGetValues(headerName, out var values))
            {
                return values.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Passes everything to GerarLogs, turning a null series or number into 0. Catches every
        /// exception, so a logging failure cannot stop ExecutaTemplate from writing the status.
        /// </summary>
        private void gerarNwaLwl(string descricaoEnvio, 
                                string conteudoEnvio, 
                                string descricaoRetorno, 
                                string conteudoRetorno, 
                                string url,
                                string nomeMetodo,
                                short? osmSerie,
                                int? osmNumero,
                                string mensagem,
                                string status,
                                string idDebug,
                                string b2bPadrao)
        {
            try
            {
                _logNwaLwlService.GerarLogs(descricaoEnvio,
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
                                            b2bPadrao);

                _logger.LogInformation($"NWA e LWL inseridos com sucesso. Descrição: {nomeMetodo}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Erro ao inserir NWA e LWL. Descrição: {nomeMetodo}, Exceção: {ex.Message}");
            }
        }
    }
}
