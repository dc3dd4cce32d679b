/*
 * Runs a timer-driven background job that reads pending laboratory results page by page, attaches
 * each record's base64 PDF to its JSON payload and hands it to the FHIR service. ExecuteAsync
 * reads the cycle length and starts the timer. DoWork uses the _executando flag so that only one
 * IntegrarResultadoLaboratorio pass runs at a time. BuscaQuery picks the SQL dialect from
 * configuration.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using WorkerIntegracao;
using Worker_Monitor_Geralaudo.Entity;
using worker_resultado_envio.Context;
using worker_resultado_envio.DTOs;
using worker_resultado_envio.Entity;
using worker_resultado_envio.Interface;
using worker_resultado_envio.Modelo;

namespace worker_resultado_envio;

public class Worker : BackgroundService
{
    private readonly ILogger<Worker> _logger;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IFhirService _fhirService;
    private int tempoCicloExecucao;
    /// <summary>
    /// Kept in a field so the timer stays referenced after ExecuteAsync returns.
    /// </summary>
    private Timer? _timer;
    /// <summary>
    /// 0 when idle and 1 while a pass is running; it is changed only through Interlocked, because
    /// timer callbacks can run on different threads.
    /// </summary>
    private int _executando;


    public Worker(ILogger<Worker> logger, IServiceScopeFactory serviceScopeFactory, IFhirService fhirService)
    {
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
        _fhirService = fhirService;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Worker Resultado Laudo iniciando...");

        FenretixConnect fenretix = new FenretixConnect();


        // The value must parse as an integer; otherwise int.Parse throws and the timer is never
        // started.
        tempoCicloExecucao = int.Parse(fenretix.f_busca_dupla_ini(_serviceScopeFactory, "SMART", "RSP_INTER", "3"));

        // First run comes after 5 seconds, then one every tempoCicloExecucao minutes: a value of 3
        // gives 3 s × 60 = 180 s. ExecuteAsync returns right after this.
        _timer = new Timer(DoWork, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(tempoCicloExecucao) * 60);

    }

    private void DoWork(object? state)
    {
        try
        {
            // The returned Task is not awaited, so exceptions thrown after its first await do not
            // reach this catch. A cycle that finds the previous run still active is skipped.
            if (Interlocked.CompareExchange(ref _executando, 1, 0) != 0)
                return;
            // The flag is reset when the task ends in any state, including faulted, so a failed
            // pass does not block later cycles.
            IntegrarResultadoLaboratorio().ContinueWith(_ => Interlocked.Exchange(ref _executando, 0));

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Falha ao enviar os dados estruturados. Mensagem: {ErrorMessage}", ex.Message);
            throw new ArgumentNullException("Falha ao enviar os dados estruturados " + ex.Message);
        }
    }

    private async Task IntegrarResultadoLaboratorio()
    {

        Console.WriteLine("Realizando Integração de Resultados Pendentes de Envio...");

        _logger.LogInformation("Worker Realizando Integração de Resultados de Exames às: {time}", DateTimeOffset.Now);

        try
        {
            // Each page reads 100 rows, and the query receives the offset and the page size as its
            // two positional parameters, so pageNumber 2 reads from row 200.
            int pageSize = 100; // defina o tamanho da página conforme necessário
            int pageNumber = 0;
            List<ResultadoFenretixEnvioDTO> rPlansEnvio;

            do
            {
                // Each page gets a new scope and a new DtoDb, and both are disposed at the end of
                // that loop iteration.
                using var scope = _serviceScopeFactory.CreateScope();
                var _context = scope.ServiceProvider.GetRequiredService<DtoDb>();

                // The query is chosen from configuration on every page; a missing or unknown
                // database type throws and ends the pass through the catch below.
                var query = BuscaQuery();

                // Usar FromSqlRaw com parâmetros de paginação (offset e tamanho da página)
                rPlansEnvio = await _context.Set<ResultadoFenretixEnvioDTO>()
                    .FromSqlRaw(query, pageNumber * pageSize, pageSize)
                    .AsNoTracking()
                    .ToListAsync();



                if (rPlansEnvio.Any())
                {
                    Console.WriteLine($"Processando lote de {rPlansEnvio.Count} rPlans (Página: {pageNumber + 1})...");

                    foreach (var itemEnvio in rPlansEnvio)
                    {
                        // Records that fail any check below are logged and skipped, and the
                        // remaining records on the page are still processed.
                        if (string.IsNullOrWhiteSpace(itemEnvio.json_envio))
                        {
                            _logger.LogWarning("JSON de envio (ap_tipo='J') vazio ou nulo para rsp_pac {RspPac}, rsp_num {RspNum}. Registro ignorado.", itemEnvio.rsp_pac, itemEnvio.rsp_num);
                            continue;
                        }

                        var base64Envio = ValidarEConverterBase64(itemEnvio.base64_envio);
                        if (string.IsNullOrWhiteSpace(base64Envio))
                        {
                            _logger.LogWarning("Base64 de envio (ap_tipo='B') vazio ou inválido para rsp_pac {RspPac}, rsp_num {RspNum}. Registro ignorado.", itemEnvio.rsp_pac, itemEnvio.rsp_num);
                            continue;
                        }

                        string jsonEnvioFinal;
                        try
                        {
                            // This throws when the JSON cannot be parsed or lacks a 'variables'
                            // object, and the catch then skips the record.
                            jsonEnvioFinal = AddPdfToJson(itemEnvio.json_envio, base64Envio);
                        }
                        catch (Exception exJson)
                        {
                            _logger.LogWarning(exJson, "JSON de envio inválido para rsp_pac {RspPac}, rsp_num {RspNum}. Registro ignorado.", itemEnvio.rsp_pac, itemEnvio.rsp_num);
                            continue;
                        }

                        // Primeiro, precisa autenticar (necessário para BuscaIdTemplate)
                        var autenticacao = await _fhirService.AutenticarAsync(itemEnvio.osm_cnv, itemEnvio.rsp_perfil);

                        // Verificar se autenticação foi bem-sucedida
                        if (!_fhirService.Autenticar())
                        {
                            _logger.LogWarning("Autenticação FHIR falhou");
                            continue;
                        }

                        // Agora busca o ID do template usando os dados da autenticação
                        var idTemplate = _fhirService.BuscaIdTemplate(itemEnvio.rsp_perfil);
                        // A null or empty template ID skips the record; otherwise the final JSON
                        // and the ID go to ExecutaTemplate.
                        if (string.IsNullOrEmpty(idTemplate))
                        {
                            _logger.LogWarning("Não foi encontrado ID do template do Resultado Laboratório.");
                            continue;
                        }

                        // Executa envio
                        _fhirService.ExecutaTemplate(itemEnvio.rsp_pac, itemEnvio.rsp_osm_serie, itemEnvio.rsp_osm_num, itemEnvio.rsp_num, jsonEnvioFinal, idTemplate);


                    }
                }

                // The page number advances even when records were skipped, and the loop stops at
                // the first page that returns no rows.
                pageNumber++;
            }
            while (rPlansEnvio.Any()); // Continua enquanto houver resultados na página anterior
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Falha ao enviar os resultados de laboratório. Mensagem: {ErrorMessage}", ex.Message);
            // Any failure, including one from BuscaQuery or the database, stops the remaining
            // pages and is rethrown, so the task ends faulted.
            throw new ArgumentNullException("Falha ao enviar os resultados de laboratório " + ex.Message);
        }
    }
    /// <summary>
    /// Keeps only letters, digits and + / - _, maps - and _ to + and /, then pads with = to a
    /// multiple of four. For example, "SGk=" followed by a newline becomes "SGk" and then "SGk=";
    /// input with no kept characters returns an empty string.
    /// </summary>
    public static string ValidarEConverterBase64(string base64Input)
    {
        if (string.IsNullOrWhiteSpace(base64Input))
            return string.Empty;

        // Remove caracteres inválidos e espaços em branco
        var sb = new System.Text.StringBuilder();
        foreach (var c in base64Input)
        {
            if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/' || c == '-' || c == '_')
            {
                sb.Append(c);
            }
        }
        var cleaned = sb.ToString();

        // Substitui '-' por '+' e '_' por '/'
        cleaned = cleaned.Replace('-', '+').Replace('_', '/');

        // Ajusta o padding se necessário
        int mod4 = cleaned.Length % 4;
        // Example: 6 kept characters leave 6 % 4 = 2, so two = signs are appended, giving a length
        // of 8.
        if (mod4 != 0)
        {
            cleaned = cleaned.PadRight(cleaned.Length + (4 - mod4), '=');
        }

        return cleaned;
    }

    private string AddPdfToJson(string jsonEnvio, string base64Envio)
    {
        // Parsing throws on invalid JSON or a non-object root, and the next step throws when
        // 'variables' is missing or is not an object; the caller catches both cases.
        var root = JsonNode.Parse(jsonEnvio)!.AsObject();

        var variables = root["variables"]!.AsObject();

        // adiciona a nova propriedade
        variables["conteudoPdfBase64"] = base64Envio ?? "";

        // serializa novamente (pretty opcional)
        var options = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        return root.ToJsonString(options);
    }

    public string BuscaQuery()
    {
        var query = "";

        // The value is read from the shared configuration on each call, and the match ignores case
        // and surrounding spaces, so " sqlserver " selects the SQL Server query.
        var tipoBanco = WorkerIntegracao.GerenciadorConfiguracoes.AppSetting["workerresultadolaudo:tipobanco"];

        // Chama a função de constantes correta para o banco de dados configurado
        //  O operador switch normaliza o valor detectado (upper/trim) para escolher a query correta
        switch (tipoBanco?.Trim().ToUpperInvariant())
        {
            case "SQLSERVER":
            case "MSSQL":
                query = Constantes.queryBuscaEnvioSQL();   // SQL Server
                break;

            case "ORACLE":
                query = Constantes.queryBuscaEnvioOracle();   // Oracle
                break;

            // A value of only spaces trims to "" and is handled here like the missing key.
            case "": // fallthrough intencional
            case null:
                throw new InvalidOperationException("A chave de configuração 'workerresultadolaudo:tipobanco' não foi informada.");

            default:
                throw new NotSupportedException($"Banco '{tipoBanco}' não suportado. Use 'SqlServer' ou 'Oracle'.");
        }

        return query;

    }
}
