/*
 * Loads database connection settings from an INI file whose path comes from appsettings.json and
 * exposes them as static properties. CarregarVariaveis must run before any of those properties is
 * read. It parses the file as Latin-1, and LoadConfig then copies values from the SMART section.
 * The password comes from ELogPass through OfDecrypt when that entry is non-empty, and from
 * LogPass otherwise.
 */
using IniParser;
using IniParser.Model;
using System;

namespace Worker_Monitor_Geralaudo.Entity
{
    public static class Conexao
    {
        public static IniData IniConfig { get; private set; }

        public static string ServerName { get; private set; }
        public static string UserName { get; private set; }
        public static string Password { get; private set; }
        public static string UserId { get; private set; }
        public static string Database { get; private set; }

        public static void CarregarVariaveis()
        {
            try
            {
                FileIniDataParser parser = new FileIniDataParser();
                var pathMonitorResultadoLaudo = GerenciadorConfiguracoes.AppSetting["WorkerResultadoLaudo:caminhoIniWindows"];
                IniConfig = parser.ReadFile(pathMonitorResultadoLaudo, System.Text.Encoding.Latin1);
                LoadConfig();
            }
            catch (Exception ex)
            {
                // Any failure in reading the file, in LoadConfig or in OfDecrypt surfaces as an
                // ArgumentException carrying only the inner message, so the original exception
                // type is lost.
                throw new ArgumentException($"Não foi possível ler o arquivo INI SMART em c:\\smart\\workerresultadolaudo.ini \n- {ex.Message}");
            }
        }

        private static void LoadConfig()
        {
            Console.WriteLine("Realizando leitura do arquivo ini...");
            var serverName = IniConfig["SMART"]["ServerName"];
            var logId = IniConfig["SMART"]["LogId"];
            var logPass = IniConfig["SMART"]["LogPass"];
            var eLogPass = IniConfig["SMART"]["ELogPass"];
            var userId = IniConfig["SMART"]["UserId"];
            var dataBase = IniConfig["SMART"]["DataBase"];
            Console.WriteLine($"Realizando ... {serverName}, {logId}, {userId}, {dataBase} ");
            // Usa ELogPass priorizando quando presente; se vazio usa LogPass
            var password = string.IsNullOrEmpty(eLogPass) ? logPass : OfDecrypt(eLogPass);

            // Mantém compatibilidade guardando nas propriedades estáticas
            ServerName = serverName;
            UserName = logId;
            Password = password;
            UserId = userId;
            Database = dataBase;
        }

        private static string OfDecrypt(string encryptedString)
        {
            string inputString = encryptedString;
            string userKey = "KEY_PLACEHOLDER";
            string outputString = string.Empty;

            int keyPos = 1;                  // posição inicial 1
            int keyLength = userKey.Length;
            int inLength = inputString.Length;

            // Each output character is the input character at index i-1 minus the key character at
            // index keyPos-1, taken as an integer code and cast back to char. keyPos cycles
            // through 1..keyLength, so with a key of length 3 the positions used are 1, 2, 3, 1,
            // 2, and so on.
            for (int i = 1; i <= inLength; i++)
            {
                // Right returns the suffix that starts at index i-1 and Asc takes its first
                // character, so this reads the i-th character counting from 1. The key line works
                // the same way for keyPos.
                int codigoEntrada = Asc(Right(inputString, (inLength - i) + 1));       // char da entrada
                int codigoChave = Asc(Right(userKey, (keyLength - keyPos) + 1));     // chave

                codigoEntrada -= codigoChave;
                outputString += (char)codigoEntrada;

                keyPos++;
                if (keyPos > keyLength)
                    keyPos = 1;
            }

            return outputString;
        }

        /// <summary>
        /// Requires len between 0 and str.Length. OfDecrypt passes values from Length down to 1, so
        /// the suffix is never empty.
        /// </summary>
        private static string Right(string str, int len)
        {
            return str.Substring(str.Length - len);
        }

        private static int Asc(string str)
        {
            return str.ToCharArray()[0];
        }
    }
}
