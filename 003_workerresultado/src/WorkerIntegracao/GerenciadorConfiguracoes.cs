/*
 * Loads configuration once, on first access, from appsettings.json in the current directory. That
 * file is required, so its absence fails initialization.
 */
using Microsoft.Extensions.Configuration;
using System.IO;

namespace WorkerIntegracao
{
    public static class GerenciadorConfiguracoes
    {
        public static IConfiguration AppSetting { get; }

        static GerenciadorConfiguracoes()
        {
            AppSetting = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile($"appsettings.json")
                .Build();
        }
    }
}
