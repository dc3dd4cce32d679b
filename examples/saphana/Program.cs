// Example of part 005: builds a connection string from typed properties, reads it back into a
// second builder, and prints one fixed-point number in its three formats. Needs no server.
//   dotnet run
using System.Data.CData.SAPHANA;
using SapHana.Metadata;

namespace exemplo_saphana
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = new SAPHANAConnectionStringBuilder { Server = "localhost", Port = "39015", User = "SYSTEM", Password = "senha;secreta", Timeout = 30 };
            Console.WriteLine(builder.ConnectionString);

            var lido = new SAPHANAConnectionStringBuilder(builder.ConnectionString);
            Console.WriteLine($"Server={lido.Server} Port={lido.Port} User={lido.User} Password={lido.Password} Timeout={lido.Timeout}");

            var valor = new DecimalValue("12345", -3, false);
            Console.WriteLine($"{valor.Format(DecimalValue.GeneralFormat)} {valor.Format(DecimalValue.FixedFormat)} {valor.Format(DecimalValue.ExponentFormat)}");
        }
    }
}
