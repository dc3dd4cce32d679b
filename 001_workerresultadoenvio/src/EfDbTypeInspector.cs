/*
 * Prints to the console a column-by-column comparison for one entity between the EF Core model
 * (CLR type and configured store type) and the live SQL Server table, then flags int/smallint
 * pairings that differ. PrintMappingMismatch takes the table and schema from the model and gets
 * the database side from GetDbColumnTypes. That method queries INFORMATION_SCHEMA.COLUMNS on the
 * context's own connection, and the two sides are joined by column name without regard to case.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

public static class EfDbTypeInspector
{
    public static void PrintMappingMismatch<TContext, TEntity>(TContext ctx)
        where TContext : DbContext
        where TEntity : class
    {
        // 1) Mapeamento EF (o que o modelo diz)
        var et = ctx.Model.FindEntityType(typeof(TEntity));
        if (et is null)
        {
            Console.WriteLine($"[Diag] Entity type {typeof(TEntity).Name} não encontrado no modelo.");
            return;
        }

        var table = et.GetTableName();
        // When the model has no schema, the table is looked up as dbo, so an entity mapped without
        // a schema is compared against dbo.<table>.
        var schema = et.GetSchema() ?? "dbo";
        var storeObj = StoreObjectIdentifier.Table(table, schema);

        Console.WriteLine($"[Diag] Tabela mapeada: {schema}.{table}");

        // 2) Colunas com tipos CLR e store (como o EF interpreta)
        var efCols = et.GetProperties()
            .Select(p => new
            {
                p,
                ClrTypeName = p.ClrType.Name,
                ColumnName = p.GetColumnName(storeObj) ?? p.Name,
                EfStoreType = p.GetColumnType()           // o tipo de coluna configurado no modelo
            })
            .ToList();

        // 3) Schema no banco: pegar tipos reais do INFORMATION_SCHEMA
        var dbCols = GetDbColumnTypes(ctx, schema, table); // dict coluna -> tipo

        // 4) Comparar e imprimir resumo
        Console.WriteLine("[Diag] Comparativo coluna por coluna (CLR vs EF-store vs DB):");
        foreach (var c in efCols)
        {
            // Columns that EF maps but the catalog query did not return are printed with a
            // placeholder and left out of the divergence section below.
            var dbType = dbCols.TryGetValue(c.ColumnName, out var t) ? t : "(não encontrado no DB)";
            Console.WriteLine($" - {c.ColumnName,-25} | CLR: {c.ClrTypeName,-8} | EF-store: {(c.EfStoreType ?? "(inferido)"),-15} | DB: {dbType}");
        }

        // 5) Destaques: suspeitos típicos
        Console.WriteLine("\n[Diag] Possíveis divergências (ex.: SMALLINT vs int):");
        foreach (var c in efCols)
        {
            if (!dbCols.TryGetValue(c.ColumnName, out var dbType)) continue;

            bool clrIsInt32 = string.Equals(c.ClrTypeName, "Int32", StringComparison.OrdinalIgnoreCase);
            bool clrIsInt16 = string.Equals(c.ClrTypeName, "Int16", StringComparison.OrdinalIgnoreCase);

            // Only two pairings are reported: a smallint column read into an Int32 property, and
            // an int column read into an Int16 property, matched by the CLR type's short name.
            if (string.Equals(dbType, "smallint", StringComparison.OrdinalIgnoreCase) && clrIsInt32)
                Console.WriteLine($" * {c.ColumnName}: DB smallint x CLR int (considere usar short ou HasConversion<short>())");
            if (string.Equals(dbType, "int", StringComparison.OrdinalIgnoreCase) && clrIsInt16)
                Console.WriteLine($" * {c.ColumnName}: DB int x CLR short (considere usar int ou ajustar HasColumnType)");
        }
    }

    private static Dictionary<string, string> GetDbColumnTypes(DbContext ctx, string schema, string table)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The connection belongs to the context, so it is not disposed here and the context can
        // keep using it afterwards.
        var cn = (SqlConnection)ctx.Database.GetDbConnection();
        {
            // The method opens the connection only if it was not already open, and closes it at
            // the end only in that case, so a caller's open connection stays open.
            var opened = cn.State != ConnectionState.Open;
            if (opened) cn.Open();

            using (var cmd = cn.CreateCommand())
            {
                // Schema and table are passed as parameters, not concatenated into the SQL text;
                // DATA_TYPE holds the bare type name such as int or nvarchar, without length.
                cmd.CommandText = @"
SELECT COLUMN_NAME, DATA_TYPE
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_SCHEMA = @s AND TABLE_NAME = @t
ORDER BY ORDINAL_POSITION";
                cmd.Parameters.Add(new SqlParameter("@s", schema));
                cmd.Parameters.Add(new SqlParameter("@t", table));

                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        var col = rd.GetString(0);
                        var type = rd.GetString(1);
                        dict[col] = type;
                    }
                }
            }
            if (opened) cn.Close();
        }
        return dict;
    }
}
