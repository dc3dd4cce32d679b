/*
 * Calls worker_resultado code without a database. CalculaPeriodoBusca moves today's date back, and
 * the host's pipeline selector picks pipelines from configuration.
 */
using Microsoft.Extensions.DependencyInjection;
using worker_resultado;
using worker_resultado.Interface;

namespace Backend.Tests;

public class WorkerResultadoTests
{
    [Fact]
    public void CalculaPeriodoBusca_RecuaDiasMesesOuAnos()
    {
        var hoje = DateTime.Now.Date;
        // Unit letters match in any case (d, M, A); a number that isn't a number, or an unknown
        // unit such as S, leaves today unchanged.
        Assert.Equal(hoje.AddDays(-3), Worker.CalculaPeriodoBusca("3", "d"));
        Assert.Equal(hoje.AddMonths(-2), Worker.CalculaPeriodoBusca(" 2 ", "M"));
        Assert.Equal(hoje.AddYears(-1), Worker.CalculaPeriodoBusca("1", "A"));
        Assert.Equal(hoje, Worker.CalculaPeriodoBusca("x", "D"));
        Assert.Equal(hoje, Worker.CalculaPeriodoBusca("5", "S"));
    }

    [Fact]
    public void SelecaoDePipelines_SegueAConfiguracaoDoHost()
    {
        // The command-line value overrides appsettings' "LAB,IMG"; entries are trimmed and
        // upper-cased and blank ones are dropped, which leaves IMG alone.
        using var host = Program.CriarHost(new[] { "--WorkerResultadoLaudo:tiposDeResultadoProcessados= img , ," });
        var pipelines = host.Services.GetRequiredService<IPipelineSelectorService>().SelecionarPipelines().ToList();
        Assert.Equal("IMG", Assert.Single(pipelines).Codigo);

        // An empty value selects every pipeline, in the order LAB, IMG.
        using var todos = Program.CriarHost(new[] { "--WorkerResultadoLaudo:tiposDeResultadoProcessados=" });
        var codigos = todos.Services.GetRequiredService<IPipelineSelectorService>().SelecionarPipelines().Select(p => p.Codigo);
        Assert.Equal(new[] { "LAB", "IMG" }, codigos);
    }
}
