/*
 * Loads database connection settings from an INI file whose path comes from the
 * WorkerResultadoLaudo:caminhoIniWindows app setting, read as Latin-1. CarregarVariaveis parses
 * the file into IniConfig, then LoadConfig copies the SMART section's values into the static
 * properties. CarregarVariaveis must run before any property is read; until then they are null. A
 * password under ELogPass is decoded by OfDecrypt; otherwise LogPass is used as written.
 */
using IniParser;
using IniParser.Model;
using System;
using System.Text;
using WorkerIntegracao;

namespace worker_resultado.Entity;

public static class Conexao
{
    // IniData representa o arquivo INI lido
    public static IniData IniConfig { get; private set; }

    // Propriedades para armazenar valores de conexão
    public static string ServerName { get; private set; }
    public static string UserName { get; private set; }
    public static string Password { get; private set; }
    public static string UserId { get; private set; }
    public static string Database { get; private set; }
    public static void CarregarVariaveis()
    {
        try
        {
            // Lê o arquivo INI usando o IniParser
            var parser = new FileIniDataParser();
            var caminho = GerenciadorConfiguracoes.AppSetting["WorkerResultadoLaudo:caminhoIniWindows"];
            IniConfig = parser.ReadFile(caminho, Encoding.Latin1);
            LoadConfig();
        }
        catch (Exception e)
        {
            // Any failure while reading the file or copying its values is rethrown as
            // ArgumentException, carrying only the original message text.
            throw new ArgumentException("Não foi possível ler o arquivo INI SMART em c:\\smart\\workerresultadolaudo.ini \n- "+e.Message);
        }
    }

    private static void LoadConfig()
    {
        // LoadConfig reads IniConfig, so it only works after ReadFile in CarregarVariaveis has
        // filled it.
        Console.WriteLine("Realizando leitura do arquivo ini...");
        // Lê valores da seção SMART do arquivo INI
        string ServerNamePvt = IniConfig["SMART"]["ServerName"];
        string LogIdPvt = IniConfig["SMART"]["LogId"];
        string LogPassPvt = IniConfig["SMART"]["LogPass"];
        string eLogPassPvt = IniConfig["SMART"]["ELogPass"];
        string UserIdPvt = IniConfig["SMART"]["UserId"];
        string DataBasePvt = IniConfig["SMART"]["DataBase"];
        // Logs server, login, user id and database, leaving both password values out.
        Console.WriteLine($"Realizando ... { ServerNamePvt}, { LogIdPvt}, { UserIdPvt}, { DataBasePvt} ");
        // Se eLogPass estiver preenchido, descriptografa a senha
        string password = string.IsNullOrEmpty(eLogPassPvt) ? LogPassPvt : OfDecrypt(eLogPassPvt);

        // Armazena os dados lidos
        ServerName = ServerNamePvt;
        UserName = LogIdPvt;
        Password = password;
        UserId = UserIdPvt;
        Database = DataBasePvt;

    }

    /// <summary>
    /// Descriptografa uma string criptografada
    /// </summary>
    /// <param name="encryptedString">String criptografada que será descodificada</param>
    /// <returns>string</returns>
    /// CONVERTIDO DO VBSCRIPT

    private static string OfDecrypt(string encryptedString)
    {
        // Chave de decriptação
        string key = "CHAVE_DECRIPTACAO";

        // Characters are appended one at a time to this string, which starts empty; an empty input
        // leaves it empty.
        string decryptedString = "";
        string decodedStr = encryptedString;

        int keyIndex = 1; // Começa em 1 para manter o padrão original  

        int keyLength = key.Length;
        int codedLength = decodedStr.Length;

        // Each pass takes the i-th input character (1-based) and the keyIndex-th key character,
        // subtracts their char codes and appends the result. The key index wraps back to 1 after
        // its last character, so a key shorter than the input is reused cyclically. For example,
        // codes 200 and 120 give char 80.
        for (int i = 1; i <= codedLength; i++)
        {
            // Right with length codedLength - i + 1 starts at index i - 1, so its first char is
            // the i-th character of the input; the key is indexed the same way with keyIndex.
            char encryptedChar = Right(decodedStr, codedLength - i + 1)[0];
            char decryptChar = Right(key, keyLength - keyIndex + 1)[0];

            int encryptedAscii = Asc(encryptedChar.ToString());
            int decryptAscii = Asc(decryptChar.ToString());

            int decodedAscii = encryptedAscii - decryptAscii;
            char decodedChar = (char)decodedAscii;

            decryptedString += decodedChar;

            keyIndex++;

            if (keyIndex > keyLength)
            {
                keyIndex = 1;
            }
        }

        return decryptedString;
    }


    /// <summary>
    /// Returns the last len characters; len must be between 0 and str.Length or Substring throws.
    /// </summary>
    static string Right(string str, int len)
    {
        return str.Substring(str.Length - len);
    }

    /// <summary>
    /// Returns the UTF-16 code of the first character; an empty string throws.
    /// </summary>
    static int Asc(string str)
    {
        return str.ToCharArray()[0];
    }

}
