/*
 * Checks SAPHANAConnectionStringBuilder and DecimalValue without a database or host. It covers
 * writing and reading back connection strings, refusing unknown keywords and badly typed values,
 * and formatting a digit string with a scale in three formats.
 */
using System.Data.CData.SAPHANA;
using SapHana.Metadata;

namespace Backend.Tests;

public class SapHanaTests
{
    [Fact]
    public void ConstrutorDeConexao_MontaOTextoELeDeVolta()
    {
        var builder = new SAPHANAConnectionStringBuilder { Server = "localhost", Port = "39015", User = "SYSTEM", Password = "a;b c", Timeout = 30, UseSSL = true };

        // Keywords come out in lower case and sorted; the password holding ';' and a space is
        // quoted, and reading it back removes the quotes.
        Assert.Equal("password=\"a;b c\";port=39015;server=localhost;timeout=30;user=SYSTEM;use ssl=True", builder.ConnectionString);
        var lido = new SAPHANAConnectionStringBuilder(builder.ConnectionString);
        Assert.Equal(("localhost", "39015", "SYSTEM", "a;b c", 30, true), (lido.Server, lido.Port, lido.User, lido.Password, lido.Timeout, lido.UseSSL));
        Assert.Equal(builder.ConnectionString, lido.ConnectionString);
        // Assigning ConnectionString replaces every key, so only server remains.
        lido.ConnectionString = "Server=outro";
        Assert.Equal("server=outro", lido.ConnectionString);
    }

    [Fact]
    public void ConstrutorDeConexao_RecusaPalavraChaveDesconhecida()
    {
        var erro = Assert.Throws<ArgumentException>(() => new SAPHANAConnectionStringBuilder("Server=localhost;Servidor=x"));
        Assert.Contains("'servidor'", erro.Message);
        // The indexer refuses an unknown keyword the same way the parser does.
        Assert.Throws<ArgumentException>(() => new SAPHANAConnectionStringBuilder()["Servidor"] = "x");
    }

    [Fact]
    public void ConstrutorDeConexao_RecusaValorDeTipoErrado()
    {
        Assert.Throws<FormatException>(() => new SAPHANAConnectionStringBuilder("Server=localhost;Timeout=trinta"));
        var builder = new SAPHANAConnectionStringBuilder("Use SSL=true");
        // A failed assignment leaves the earlier value, so UseSSL stays true.
        Assert.Throws<FormatException>(() => builder["Use SSL"] = "talvez");
        Assert.True(builder.UseSSL);
    }

    [Fact]
    public void DecimalValue_FormataDigitosEEscalaNosTresFormatos()
    {
        // Digits 12345 with scale -3 and false (negative) give -12345E-3 = -12.345 = -1.2345E+1.
        var valor = new DecimalValue("12345", -3, false);
        Assert.Equal(("-12345E-3", "-12.345", "-1.2345E+1"), (valor.Format(DecimalValue.GeneralFormat), valor.Format(DecimalValue.FixedFormat), valor.Format(DecimalValue.ExponentFormat)));
        // One digit with scale -3 gets leading zeros: 0.005.
        Assert.Equal("0.005", new DecimalValue("5", -3, true).Format(DecimalValue.FixedFormat));
    }
}
