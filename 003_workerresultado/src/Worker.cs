/*
 * Hosted service that generates result files on a timer. ExecuteAsync reads the interval and
 * search-period settings through FenretixConnect and starts the timer. On each tick, DoWork runs
 * every selected pipeline in parallel. A pipeline queries rows since the computed start date in
 * its own DI scope, groups them into orders and authenticates once. It then writes each order's
 * JSON envelope against a new or reused ResFenretix record. The _emExecucao flag, changed only
 * through Interlocked, keeps ticks from overlapping. The injected services are shared by the
 * concurrent pipelines.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using worker_resultado.Context;
using worker_resultado.DTOs;
using static worker_resultado.DTOs.OsResultadosDTO;
using worker_resultado.Entity;
using worker_resultado.Interface;
using WorkerIntegracao;
using static System.Net.Mime.MediaTypeNames;

namespace worker_resultado
{
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly IFhirService _fhirService;
        private readonly IResFenretixService _resService;
        private readonly IArquivoFenretixService _arquivoService;
        private readonly IPipelineSelectorService _pipelineSelector;
        private Timer _timer;
        /// <summary>
        /// 0 when idle and 1 while a tick is running.
        /// </summary>
        private int _emExecucao;

        private string sIntervaloResPlan;
        private string sPeriodoResPlan;
        private string sPeriodoResPlanDMA;
        /// <summary>
        /// Timer period in seconds, derived from the RSP_INTER value in minutes.
        /// </summary>
        private int tempoCicloExecucao;

        public Worker(
            ILogger<Worker> logger,
            IServiceScopeFactory scopeFactory,
            IFhirService fhirService,
            IResFenretixService resService,
            IArquivoFenretixService arquivoService,
            IPipelineSelectorService pipelineSelector)
        {
            _logger = logger;
            _scopeFactory = scopeFactory;
            _fhirService = fhirService;
            _resService = resService;
            _arquivoService = arquivoService;
            _pipelineSelector = pipelineSelector;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Worker Resultado Laudo iniciando...");

            FenretixConnect objFenretix = new FenretixConnect();
            sIntervaloResPlan = objFenretix.f_busca_dupla_ini(_scopeFactory, "SMART", "RSP_INTER", "3");
            // For example, "3" gives a 180-second cycle. A value that is not an integer makes
            // int.Parse throw before the timer starts.
            tempoCicloExecucao = int.Parse(sIntervaloResPlan) * 60;

            sPeriodoResPlan = objFenretix.f_busca_dupla_ini(_scopeFactory, "SMART", "RSP_PERIOD", "3");
            // The unit letter that CalculaPeriodoBusca reads: D, M or A.
            sPeriodoResPlanDMA = objFenretix.f_busca_dupla_ini(_scopeFactory, "SMART", "RSP_PERDMA", "D");

            // First run after 5 seconds, then every tempoCicloExecucao seconds; the timer does not
            // wait for a previous run to finish, so a tick arriving during a run is skipped.
            _timer = new Timer(DoWork, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(tempoCicloExecucao));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Because it is async void, nothing awaits this method, so the outer catch keeps
        /// exceptions from escaping onto the timer thread.
        /// </summary>
        private async void DoWork(object state)
        {
            // If a previous tick still holds the flag, CompareExchange returns 1 and this tick
            // exits at once. Otherwise the flag stays 1 until the finally block.
            if (Interlocked.CompareExchange(ref _emExecucao, 1, 0) != 0)
                return;
            try
            {
                var pipelines = _pipelineSelector.SelecionarPipelines();
                // Task.Run starts each pipeline on the thread pool, so all of them run at the same
                // time.
                var tasks = pipelines.Select(p => Task.Run(() => ProcessarPipeline(p))).ToList();
                try
                {
                    await Task.WhenAll(tasks);
                }
                catch
                {
                    // cada pipeline loga seu próprio erro
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro na execução do worker.");
            }
            finally
            {
                // The reset runs in finally, so a failed run does not block every later tick.
                Interlocked.Exchange(ref _emExecucao, 0);
            }
        }

        private async Task ProcessarPipeline(IResultadoPipeline pipeline)
        {
            try
            {
                _logger.LogInformation("Executando pipeline {Pipe}...", pipeline.Nome);

                // Configuration keys ignore case, so this is the same key the pipelines' error
                // messages name. A missing value makes ObterQuery throw, and the catch below logs
                // it.
                var tipoBanco = GerenciadorConfiguracoes.AppSetting["WorkerResultadoLaudo:tipobanco"];
                var query = pipeline.ObterQuery(tipoBanco);

                // The date is recomputed from the current day on every run, so the search window
                // moves forward daily.
                var dataInicioBusca = CalculaPeriodoBusca(sPeriodoResPlan, sPeriodoResPlanDMA);

                // Each pipeline run gets its own scope, and the DtoDb resolved from it is disposed
                // when this method ends.
                using var scope = _scopeFactory.CreateScope();
                var db = scope.ServiceProvider.GetRequiredService<DtoDb>();

                var dadosBrutos = await ExecutarQuery(db, query, pipeline, dataInicioBusca);
                var osList = pipeline.Agrupar(dadosBrutos);

                // Authentication happens once per pipeline run, and its oid is stamped on every
                // order.
                var cfg = await _fhirService.AutenticarAsync();
                foreach (var os in osList)
                {
                    // Orders are handled one after another. An exception in one order skips the
                    // remaining orders of this run and ends in the catch below.
                    await ProcessarOS(os, pipeline, cfg.oid);
                }

                _logger.LogInformation("Pipeline {Pipe} concluída.", pipeline.Nome);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Falha ao executar pipeline {Pipe}", pipeline.Nome);
            }
        }

        private async Task<List<object>> ExecutarQuery<TDto>(
                                                        DtoDb db,
                                                        string query, 
                                                        DateTime dataIni,    
                                                        int pageStart, 
                                                        int pageSize) where TDto : class
        {
            // FromSqlRaw sends the three values as parameters in this order, so the query's first,
            // second and third placeholders receive the start date, offset and page size.
            var raw = db.Set<TDto>()
                        .FromSqlRaw(query, dataIni, pageStart, pageSize)
                        .AsNoTracking()
                        .Cast<object>();
            var dados = await raw.ToListAsync();
            return dados;
        }

        /// <summary>
        /// Picks the generic overload by comparing Type objects, because Set&lt;T&gt; needs the
        /// type at compile time. The paging values are always 0 and 200. A failure is logged and
        /// yields an empty list, so the pipeline continues with no orders.
        /// </summary>
        private async Task<List<object>> ExecutarQuery(DtoDb db, string query, IResultadoPipeline pipeline, DateTime dataIni)
        {
            try
            {
                var dtoType = pipeline.ObterDtoType();
         
                if (dtoType == typeof(ResultadoFenretixDTO))
                {
                    var dados = await ExecutarQuery<ResultadoFenretixDTO>(db, query, dataIni, 0, 200);
                    return dados;
                }
                else if (dtoType == typeof(ResultadoFenretixImagemDTO))
                {
                    var dados = await ExecutarQuery<ResultadoFenretixImagemDTO>(db, query, dataIni, 0, 200);
                    return dados;
                }

                throw new InvalidOperationException($"Tipo DTO não suportado pelo Worker: {dtoType.Name}");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro ao executar query no pipeline {Pipe}", pipeline.Nome);
                return new List<object>();
            }
        }

        private async Task ProcessarOS(OsResultadoDTO os, IResultadoPipeline pipeline, string oid)
        {
            os.oidSistemaOrigem = oid;

            // Fresh GUIDs on every pass mean reprocessing the same order produces new identifiers
            // in its envelope.
            os.uuid1 = Guid.NewGuid().ToString();
            os.uuid2 = Guid.NewGuid().ToString();
            os.uuid3 = Guid.NewGuid().ToString();

            var payload = os.ToEnvelopeJson(false, "", true);
            // A blank envelope leaves the order untouched: no record and no file.
            if (string.IsNullOrWhiteSpace(payload))
                return;

            int? rspNum;
            // A "NOVO" order gets a new record with status "G", and AddItem supplies its number.
            // Any other order reuses its rsp_num and has its status reset to "G".
            if (os.tipo_envio == "NOVO")
            {
                var res = pipeline.CriarResFenretix(os, "G");
                rspNum = _resService.AddItem(res);
            }
            else
            {
                rspNum = os.rsp_num;
                if (rspNum.HasValue)
                    _resService.SetStatus(os.pac_reg, rspNum.Value, "G", "Reprocessando geração de laudo");
            }

            // Without a number (AddItem returned none, or the order carried no rsp_num) nothing is
            // stored.
            if (!rspNum.HasValue)
                return;

            // Deleting before adding leaves each response with the newest payload as its stored
            // file of type "J".
            _arquivoService.DeleteItem(new ArquivoFenretix
            {
                ap_rsp_pac = os.pac_reg,
                ap_rsp_num = rspNum.Value
            });
            _arquivoService.AddItem(new ArquivoFenretix
            {
                ap_rsp_pac = os.pac_reg,
                ap_rsp_num = rspNum.Value,
                ap_tipo = "J",
                ap_arquivo = payload
            });
        }

        /// <summary>
        /// Returns today at midnight minus the period in days, months or years, chosen by the first
        /// letter of the unit, ignoring case. For example, if today is the 10th and the inputs are
        /// "3" and "d", the result is the 7th at midnight. A period that is negative or not an
        /// integer returns today. So does a unit not starting with D, M or A.
        /// </summary>
        public static DateTime CalculaPeriodoBusca(string sPeriodoResPlan, string sPeriodoResPlanDMA)
        {
            DateTime dataInicioBusca = DateTime.Now.Date;

            if (!int.TryParse((sPeriodoResPlan ?? "").Trim(), out var periodo) || periodo < 0)
                return dataInicioBusca;

            var dma = (sPeriodoResPlanDMA ?? "").Trim().ToUpper();

            if (dma.StartsWith("D")) dataInicioBusca = dataInicioBusca.AddDays(-periodo);
            else if (dma.StartsWith("M")) dataInicioBusca = dataInicioBusca.AddMonths(-periodo);
            else if (dma.StartsWith("A")) dataInicioBusca = dataInicioBusca.AddYears(-periodo);

            return dataInicioBusca;
        }
    }
}
