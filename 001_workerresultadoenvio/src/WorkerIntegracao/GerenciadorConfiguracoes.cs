/*
 * Builds a configuration once, on first use of AppSetting, from a required appsettings.json in the
 * current working directory.
 */
using Microsoft.Extensions.Configuration;

namespace WorkerIntegracao
{
    public static class GerenciadorConfiguracoes
    {
         public static IConfiguration AppSetting { get; }

         static GerenciadorConfiguracoes()
         {
             AppSetting = new ConfigurationBuilder()
                .SetBasePath(System.IO.Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json")
                .Build();
         }
    }
}
