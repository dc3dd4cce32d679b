/*
 * Builds the configuration from appsettings.json in the current working directory once, on first
 * access to AppSetting. A missing file makes that first access fail.
 */
using Microsoft.Extensions.Configuration;
using System.IO;

namespace Worker_Monitor_Geralaudo
{
    public static class GerenciadorConfiguracoes
    {

        public static IConfiguration AppSetting { get; }
        static GerenciadorConfiguracoes()
        {
            AppSetting = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json")
                .Build();
        }
    }
}
