using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using Worker_Monitor_Geralaudo.Interface;

namespace Worker_Monitor_Geralaudo
{
    public sealed class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private readonly IOptionsMonitor<MonitorOptions> _optionsMonitor;
        private readonly IResFenretixService _resFenretixService;
        /// <summary>
        /// These three fields stay zero or null until ExecuteAsync fills them, and that happens
        /// before the first cycle runs.
        /// </summary>
        private int IntervaloVerificacaoMinutos;
        private int TempoMaximoExecucaoMinutos;
        private string TipoBanco;

        public Worker(
            ILogger<Worker> logger,
            IOptionsMonitor<MonitorOptions> optionsMonitor,
            IReprocessamentoRepositoryFactory repoFactory,
            IResFenretixService resFenretixService)
        {
            _logger = logger;
            _optionsMonitor = optionsMonitor;
            _resFenretixService = resFenretixService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var options = _optionsMonitor.CurrentValue;
            int tmp;
            // Configuration keys are case-insensitive, so this prefix matches the
            // WorkerResultadoLaudo section that Conexao reads. A missing or non-numeric value
            // gives the default.
            if (int.TryParse(GerenciadorConfiguracoes.AppSetting["workerresultadolaudo:IntervaloVerificacaoMinutos"], out tmp))
            {
                IntervaloVerificacaoMinutos = tmp;
            }
            else
            {
                IntervaloVerificacaoMinutos = 5; // valor padrão se não conseguir converter
            }

            int limExe;
            if (int.TryParse(GerenciadorConfiguracoes.AppSetting["workerresultadolaudo:TempoMaximoExecucaoMinutos"], out limExe))
            {
                TempoMaximoExecucaoMinutos = limExe;
            }
            else
            {
                TempoMaximoExecucaoMinutos = 20; // valor padrão se não conseguir converter
            }

            TipoBanco = GerenciadorConfiguracoes.AppSetting["workerresultadolaudo:tipoBanco"];
            // Math.Max clamps zero or negative settings to one minute, because PeriodicTimer
            // rejects a non-positive period.
            var intervalo = TimeSpan.FromMinutes(Math.Max(1, IntervaloVerificacaoMinutos));
            _logger.LogInformation("Monitor iniciando. Intervalo={intervalo} min, LimiteExecucao={limite} min, Banco={banco}", IntervaloVerificacaoMinutos, TempoMaximoExecucaoMinutos, TipoBanco);
            using var timer = new PeriodicTimer(intervalo);

            try
            {
                // roda imediatamente
                await RodarCicloAsync(stoppingToken);

                // Ticks that arrive during a long cycle are coalesced into at most one pending
                // tick, so cycles never overlap and missed ticks do not queue up.
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    await RodarCicloAsync(stoppingToken);
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                _logger.LogInformation("Monitor cancelado.");
            }
        }

        private async Task RodarCicloAsync(CancellationToken stoppingToken)
        {
            // CurrentValue is read on every cycle, so reloaded ProcessNames are used from the next
            // cycle on.
            var options = _optionsMonitor.CurrentValue;
            var limiteExecucao = TimeSpan.FromMinutes(Math.Max(1, TempoMaximoExecucaoMinutos));
            // 1) Rodar operações de reprocessamento via repositório (ResFenretix)
            try
            {
                // The explicit status E and this message replace the defaults of the service
                // method. Each step has its own catch, so a database failure does not skip the
                // process check below.
                var afetados = await _resFenretixService.MarcarEmProcessamentoEstouradosParaReprocessoAsync(limiteExecucao, "E", @"Monitor GeraLaudo: Excedeu tempo de geração de laudo.(" + DateTime.Now.ToString() + ")", stoppingToken);
                _logger.LogInformation("Ciclo: afetados={afetados}", afetados);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro nas operações de reprocessamento (ResFenretix)");
            }

            // 2) Verificar processos e tratar os que estouraram o limite
            try
            {
                await VerificarETratarAsync(options, stoppingToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro no ciclo de monitoramento de processos");
            }
        }

        private async Task VerificarETratarAsync(MonitorOptions options, CancellationToken ct)
        {
            var limiteExecucao = TimeSpan.FromMinutes(Math.Max(1, TempoMaximoExecucaoMinutos));

            // A null or empty ProcessNames list falls back to geralaudo alone, because a null
            // Length does not compare greater than 0.
            var nomes = options.ProcessNames?.Length > 0
                ? options.ProcessNames
                : new[] { "geralaudo" };

            foreach (var nome in nomes)
            {
                var processos = Process.GetProcessesByName(nome);
                foreach (var p in processos)
                {
                    try
                    {
                        // StartTime can throw for a process that has already exited or that cannot
                        // be inspected. The outer catch logs it and moves on to the next process.
                        var start = p.StartTime;
                        // Both sides of this subtraction are local time, since StartTime is
                        // reported in local time.
                        var uptime = DateTime.Now - start;

                        _logger.LogDebug("Proc {nome} (PID={pid}) rodando há {min} min",
                            nome, p.Id, uptime.TotalMinutes.ToString("0.0"));

                        if (uptime > limiteExecucao)
                        {
                            _logger.LogWarning("Tempo excedido. Marcando para reprocessar e matando PID {pid} ({nome})", p.Id, nome);
                            try
                            {
                                // finaliza o processo
                                p.Kill(entireProcessTree: true);
                                // Kill also ends child processes. The wait is bounded at 15
                                // seconds, and the next log line is written whether or not the
                                // process exited within that time.
                                p.WaitForExit(15000); // espera até 15s
                                _logger.LogInformation("Processo {pid} finalizado.", p.Id);
                            }
                            catch (Exception ex2)
                            {
                                _logger.LogError(ex2, "Falha ao finalizar processo {pid}", p.Id);
                            }

                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Erro avaliando processo {pid}", p.Id);
                    }
                }
            }

            // Nothing above is awaited, so awaiting a completed task only gives the async method a
            // completed Task to return.
            await Task.CompletedTask;
        }

    }
}
