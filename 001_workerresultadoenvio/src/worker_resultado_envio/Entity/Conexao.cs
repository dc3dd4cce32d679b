/*
 * Loads database connection settings from an INI file whose path comes from app settings, reading
 * it as Latin-1 and filling the static properties from its SMART section. CarregarVariaveis must
 * run before any property is read; until then they stay null. The password comes from ELogPass,
 * decoded by a character-wise subtraction against a fixed key, and falls back to the plain LogPass
 * entry when ELogPass is empty.
 */
using System;
using IniParser;
using IniParser.Model;
using WorkerIntegracao;
using Microsoft.EntityFrameworkCore;


namespace worker_resultado_envio.Entity
{
    public static class Conexao
    {
        public static IniData? IniConfig { get; private set; }
        public static string? ServerName { get; private set; }
        public static string? UserName { get; private set; }
        public static string? Password { get; private set; }
        public static string? UserId { get; private set; }
        public static string? Database { get; private set; }

        public static void CarregarVariaveis()
        {
            // Any failure, whether from reading the file or from LoadConfig, is rethrown as
            // ArgumentException carrying the original message; the inner exception is not
            // attached.
            try
            {
                var parser = new FileIniDataParser();
                string? iniWindowsPath = GerenciadorConfiguracoes.AppSetting["WorkerResultadoLaudo:caminhoIniWindows"];
                IniConfig = parser.ReadFile(iniWindowsPath, System.Text.Encoding.Latin1);
                LoadConfig();
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Não foi possível ler o arquivo INI SMART em c:\\smart\\workerresultadolaudo.ini \n- " + ex.Message);
            }
        }


        private static void LoadConfig()
        {
                Console.WriteLine("Realizando leitura do arquivo ini...");
                string? serverName = IniConfig["SMART"]["ServerName"];
                string? logId = IniConfig["SMART"]["LogId"];
                string? logPass = IniConfig["SMART"]["LogPass"];
                string? eLogPass = IniConfig["SMART"]["ELogPass"]; 
                string? userId = IniConfig["SMART"]["UserId"];
                string? dataBase = IniConfig["SMART"]["DataBase"];

                Console.WriteLine($"Realizando ... {serverName}, {logId}, {userId}, {dataBase} ");

                string password = string.IsNullOrEmpty(eLogPass) ? logPass! : OfDecrypt(eLogPass);

                ServerName = serverName;
                UserName = logId;
                Password = password;
                UserId = userId;
                Database = dataBase;
        }

        private static string OfDecrypt(string? encryptedString)
        {
            string encryptedInput = encryptedString!;
            string key = "CHANGE_ME";
            string decryptedString = "";

            int keyPos = 1;
            int keyLen = key.Length;
            int encryptedLen = encryptedInput.Length;

            // Positions are 1-based. Each output character is the input character minus the key
            // character at the same position. The key position wraps back to 1 after its last
            // character, so a key of length 3 is applied at positions 1, 2, 3, 1, 2, 3.
            for (int i = 1; i <= encryptedLen; i++)
            {
                // Right with length encryptedLen - i + 1 starts at index i - 1, so Asc returns the
                // i-th character; for i = 1 it takes the whole string and yields the first
                // character.
                int charVal = Asc(Right(encryptedInput, encryptedLen - i + 1));
                int keyVal = Asc(Right(key, keyLen - keyPos + 1));

                charVal -= keyVal;
                decryptedString += (char)charVal;

                keyPos++;
                if (keyPos > keyLen)
                {
                    keyPos = 1;
                }
            }

            return decryptedString;
        }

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
