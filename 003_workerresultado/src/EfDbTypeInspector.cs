/*
 * Prints a console diagnostic for one EF Core entity that compares, property by property, the CLR
 * type, the column type declared in the EF model and the type SQL Server reports for the real
 * column. PrintMappingMismatch finds the table and schema in the model and builds the property
 * list. It then calls GetDbColumnTypes, which reads INFORMATION_SCHEMA.COLUMNS over the context's
 * own connection. Finally it prints the full table and then flags smallint/Int32 and int/Int16
 * pairs. The connection is cast to SqlConnection, so the context must use the SQL Server provider.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

public static class EfDbTypeInspector
{
    public static void PrintMappingMismatch<TContext, TEntity>(TContext ctx)
        where TContext : DbContext
        where TEntity : class
    {
        var entityType = ctx.Model.FindEntityType(typeof(TEntity));
        if (entityType == null)
        {
            Console.WriteLine($"[Diag] Entity type {typeof(TEntity).Name} não encontrado no modelo.");
            return;
        }

        var tableName = entityType.GetTableName();
        // A model entry with no schema is looked up under "dbo", the SQL Server default schema.
        var schemaName = entityType.GetSchema() ?? "dbo";
        // Passing the table identifier makes GetColumnName return the column name as mapped for
        // this specific table.
        var storeObj = StoreObjectIdentifier.Table(tableName, schemaName);

        Console.WriteLine($"[Diag] Tabela mapeada: {schemaName}.{tableName}");

        // EF-store props (EF known storage types / inferred)
        var efProps = entityType.GetProperties()
            .Select(p => new
            {
                Property = p,
                ClrTypeName = p.ClrType.Name,
                ColumnName = p.GetColumnName(storeObj) ?? p.Name,
                EfStoreType = p.GetColumnType()
            })
            .ToList();

        // Get real DB column types
        var dbTypes = GetDbColumnTypes(ctx, schemaName, tableName);

        Console.WriteLine("[Diag] Comparativo coluna por coluna (CLR vs EF-store vs DB):");
        foreach (var p in efProps)
        {
            // The dictionary ignores case, so "PAC_REG" in the model matches "pac_reg" in the
            // database.
            string dbType = dbTypes.TryGetValue(p.ColumnName, out var t) ? t : "(não encontrado no DB)";
            Console.WriteLine($" - {p.ColumnName,-25} | CLR: {p.ClrTypeName,-8} | EF-store: {(p.EfStoreType ?? "(inferido)"),-15} | DB: {dbType}");
        }

        Console.WriteLine("\n[Diag] Possíveis divergências (ex.: SMALLINT vs int):");
        foreach (var ef in efProps)
        {
            string dbType;
            if (dbTypes.TryGetValue(ef.ColumnName, out dbType))
            {
                // Type.Name is compared, so a nullable int? property, whose Name is "Nullable`1",
                // matches neither check.
                var clrIsInt = string.Equals(ef.ClrTypeName, "Int32", StringComparison.OrdinalIgnoreCase);
                var clrIsShort = string.Equals(ef.ClrTypeName, "Int16", StringComparison.OrdinalIgnoreCase);

                // Common reverse mapping / mismatch patterns
                if (string.Equals(dbType, "smallint", StringComparison.OrdinalIgnoreCase) && clrIsInt)
                {
                    Console.WriteLine($" * {ef.ColumnName}: DB smallint x CLR int (considere usar short ou HasConversion<short>())");
                }
                if (string.Equals(dbType, "int", StringComparison.OrdinalIgnoreCase) && clrIsShort)
                {
                    Console.WriteLine($" * {ef.ColumnName}: DB int x CLR short (considere usar int ou ajustar HasColumnType)");
                }
            }
        }
    }

    // Reads actual DB types from INFORMATION_SCHEMA using ADO.NET
    private static Dictionary<string, string> GetDbColumnTypes(DbContext ctx, string schema, string table)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var conn = (SqlConnection)ctx.Database.GetDbConnection();
        // The method closes the connection only if it opened it, so a connection EF already holds
        // open stays open.
        bool shouldClose = conn.State != ConnectionState.Open;
        if (shouldClose) conn.Open();

        using var cmd = conn.CreateCommand();
        // DATA_TYPE is the bare type name without length or precision, e.g. "nvarchar", not
        // "nvarchar(50)".
        cmd.CommandText = @"
SELECT COLUMN_NAME, DATA_TYPE
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_SCHEMA = @s AND TABLE_NAME = @t
ORDER BY ORDINAL_POSITION";
        cmd.Parameters.Add(new SqlParameter("@s", schema));
        cmd.Parameters.Add(new SqlParameter("@t", table));

        using var r = cmd.ExecuteReader();
        while (r.Read())
        {
            var col = r.GetString(0);
            var type = r.GetString(1);
            dict[col] = type;
        }

        if (shouldClose) conn.Close();
        return dict;
    }
}
