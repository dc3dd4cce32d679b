using System.Diagnostics;
using Microsoft.Data.SqlClient;

namespace Backend.Tests;

[Collection("standins")]
public class MonitorJobTests
{
    private readonly StandIns _s;

    public MonitorJobTests(StandIns s) => _s = s;

    private string Status(int pac) => _s.Texto("SELECT rsp_status FROM res_fenretix WHERE rsp_pac = @pac", new SqlParameter("@pac", pac));

    [Fact]
    public void RegistrosPresosVaoParaE_EProcessoGeralaudoAlemDoLimiteEFinalizado()
    {
        _s.Banco.Execute("INSERT INTO res_fenretix (rsp_pac, rsp_num, rsp_osm_serie, rsp_osm_num, rsp_status, rsp_perfil, rsp_dthr) VALUES (21, 1, 1, 91, 'I', 'I', @antes), (22, 1, 1, 91, 'M', 'I', @agora)",
            new SqlParameter("@antes", DateTime.Now.AddHours(-1)), new SqlParameter("@agora", DateTime.Now.AddMinutes(5)));
        var pasta = Directory.CreateTempSubdirectory().FullName;
        var geralaudo = Path.Combine(pasta, "geralaudo");
        // A copy of sleep named geralaudo gives the process the name the monitor matches on; with
        // 600 seconds to run, only the monitor can end it in time.
        File.Copy("/bin/sleep", geralaudo);
        File.SetUnixFileMode(geralaudo, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        using var processo = Process.Start(geralaudo, "600");
        // The limit is one minute (TempoMaximoExecucaoMinutos in the tests' appsettings).
        Thread.Sleep(TimeSpan.FromSeconds(62));

        // Waits for both effects, because the row update and the process kill need not happen
        // together.
        StandIns.RodarAte(Worker_Monitor_Geralaudo.Program.CriarHost([]), () => Status(21) != "I" && processo.HasExited);

        Assert.Equal("E", Status(21));
        Assert.StartsWith("Monitor GeraLaudo", _s.Texto("SELECT rsp_mensagem FROM res_fenretix WHERE rsp_pac = 21"));
        Assert.Equal("M", Status(22));
        Directory.Delete(pasta, true);
    }
}
