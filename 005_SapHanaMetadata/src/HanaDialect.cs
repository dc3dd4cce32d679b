/*
 * Generates SAP HANA SQL text from the parsed statement model by overriding the base Dialect.
 * Rename-table and rename-column alters become standalone RENAME statements, and add, alter and
 * drop column actions become ADD (...), ALTER (...) and DROP (...). Column definitions pick their
 * type through TypeMappingTable, and key and unique columns are gathered into one constraint
 * clause. Identifiers pass through NameFormatter.Normalize and are then quoted with QuotedOptions.
 * HanaDataAccess builds its SQL through the static Instance together with QuotedOptions or
 * UnquotedOptions.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal class HanaDialect : Dialect
    {
        public HanaDialect()
        {
        }

        public override RebuildOptions GetRebuildOptions()
        {
            return QuotedOptions;
        }

        /// <summary>
        /// Only two alter-table options are handled here: RENAME_TABLE and RENAME_COLUMN. Every
        /// other statement, and every other alter option, is passed to base.Build. The action is
        /// cast to ReNameTableAction or ReNameColumnAction on the strength of its option alone, so
        /// the option and the action's type must agree.
        /// </summary>
        public override string Build(SqlStatement statement)
        {
            if (statement is SqlAlterTableStatement)
            {
                SqlAlterTableStatement alterStatement = (SqlAlterTableStatement)statement;
                AlterTableAction action = alterStatement.GetAlterTableAction();
                if (SqlAlterOptions.RENAME_TABLE == action.GetAlterOption())
                {
                    TextBuilder sb = new TextBuilder();
                    sb.Append("RENAME TABLE ").Append(QuoteTable(alterStatement.GetTable())).Append(" TO ").Append(QuoteTable(((ReNameTableAction)action).GetNameToTable()));
                    return sb.ToString();
                }
                if (SqlAlterOptions.RENAME_COLUMN == action.GetAlterOption())
                {
                    TextBuilder sb = new TextBuilder();
                    ReNameColumnAction renameAction = (ReNameColumnAction)action;
                    SqlTable table = alterStatement.GetTable();
                    SqlColumn srcColumn = renameAction.GetSrcColumn();
                    SqlColumn destColumn = renameAction.GetNameToColumn();
                    // The table is written in front of the source column name, giving RENAME
                    // COLUMN <table>."OLD" TO "NEW". The target column name is written without a
                    // table.
                    sb.Append("RENAME COLUMN ").Append(QuoteTable(table)).Append(".").Append(QuoteColumn(srcColumn.GetColumnName())).Append(" TO ").Append(QuoteColumn(destColumn.GetColumnName()));
                    return sb.ToString();
                }
            }
            return base.Build(statement);
        }

        /// <summary>
        /// Only the first column definition is used, even when the action holds several. No SQL is
        /// built here when the action has no columns or its option is not ADD_COLUMN, ALTER_COLUMN
        /// or DROP_COLUMN. In those cases the builder stays empty and base.BuildAlterAction
        /// produces the text.
        /// </summary>
        public override string BuildAlterAction(AlterAction action)
        {
            if (action is AlterTableAction)
            {
                AlterTableAction tableAction = (AlterTableAction)action;
                SqlCollection<SqlColumnDefinition> columns = tableAction.GetColumnDefinitions();
                if (columns.Size() > 0)
                {
                    TextBuilder sb = new TextBuilder();
                    SqlAlterOptions option = tableAction.GetAlterOption();
                    if (SqlAlterOptions.ADD_COLUMN == option)
                    {
                        sb.Append(" ADD (").Append(BuildColumnDefinition(columns.Get(0))).Append(")");
                    }
                    else if (SqlAlterOptions.ALTER_COLUMN == option)
                    {
                        sb.Append(" ALTER (").Append(BuildColumnDefinition(columns.Get(0))).Append(")");
                    }
                    else if (SqlAlterOptions.DROP_COLUMN == option)
                    {
                        // DROP needs only the quoted column name, not a full definition.
                        sb.Append(" DROP (").Append(QuoteColumn(columns.Get(0).ColumnName)).Append(")");
                    }
                    if (sb.Length() > 0)
                    {
                        return sb.ToString();
                    }
                }
            }
            return base.BuildAlterAction(action);
        }

        /// <summary>
        /// The result is the quoted name, then the type, then an optional DEFAULT, then an optional
        /// NOT NULL, separated by single spaces. Empty parts are left out.
        /// </summary>
        public override string BuildColumnDefinition(SqlColumnDefinition column)
        {
            string columnName = NameFormatter.Normalize(column.ColumnName, QuotedOptions);
            columnName = QuotedOptions.QuoteIdentifierWithDot(columnName);
            string dataType = "";
            // The parsed size only decides which type is chosen and whether a length is written; 0
            // is used when ColumnSize does not parse. The length that is written is the original
            // ColumnSize string.
            int size = StringUtil.ToInt(column.ColumnSize, 0);
            // The type is looked up three ways in turn: by HANA type name, then by alternate name,
            // then by type code 9. In the table, code 9 is the VARCHAR row. The third lookup is
            // what keeps mapping non-null for unknown types.
            TypeMapping mapping = TypeMappingTable.FindTypeMapping(column.DataType, null, null, null);
            if (mapping == null)
            {
                mapping = TypeMappingTable.FindTypeMapping(null, null, column.DataType, null);
                if (mapping == null)
                {
                    mapping = TypeMappingTable.FindTypeMapping(null, 9, null, null);
                }
            }
            // Size holds the table's linked-type column, so these branches swap a row for another
            // row. Linked type 3 (BOOLEAN) becomes code 1, which is TINYINT. Example: an NVARCHAR
            // column (linked 16) with size 6000 is over 5000, so it becomes code 25 (CLOB). CLOB
            // has no size flag, so the result is plain "CLOB". A VARBINARY column (linked 1) over
            // 5000 becomes code 27 (BLOB).
            if (3 == mapping.Size)
            {
                mapping = TypeMappingTable.FindTypeMapping(null, 1, null, null);
            }
            else if (16 == mapping.Size)
            {
                if (size > 5000)
                {
                    mapping = TypeMappingTable.FindTypeMapping(null, 25, null, null);
                }
            }
            else if (1 == mapping.Size && size > 5000)
            {
                mapping = TypeMappingTable.FindTypeMapping(null, 27, null, null);
            }
            // A length is written only when the row allows one and the parsed size is positive.
            // The scale is added only for rows that allow a scale. Examples: DECIMAL with size
            // "10" and scale "2" gives DECIMAL(10, 2), and VARCHAR with size "0" gives plain
            // VARCHAR.
            if (mapping.HasSize && size > 0)
            {
                if (mapping.HasScale && !StringUtil.IsEmpty(column.Scale))
                {
                    dataType = FormatType(mapping.TypeName, column.ColumnSize, column.Scale);
                }
                else
                {
                    dataType = FormatType(mapping.TypeName, column.ColumnSize, null);
                }
            }
            else
            {
                dataType = FormatType(mapping.TypeName, null, null);
            }
            string defaultValue = "";
            if (!StringUtil.IsEmpty(column.DefaultValue))
            {
                // The default value is inserted exactly as given, with no quoting or escaping.
                defaultValue = "DEFAULT " + column.DefaultValue;
            }
            string nullable = "";
            // Key columns never get NOT NULL here. Their constraint comes from the PRIMARY KEY
            // clause built by BuildTableConstraint.
            if (!column.IsKey && !column.IsNullable)
            {
                nullable = "NOT NULL";
            }
            TextBuilder sb = new TextBuilder();
            sb.Append(columnName);
            if (!StringUtil.IsEmpty(dataType))
            {
                sb.Append(" ").Append(dataType);
            }
            if (!StringUtil.IsEmpty(defaultValue))
            {
                sb.Append(" ").Append(defaultValue);
            }
            if (!StringUtil.IsEmpty(nullable))
            {
                sb.Append(" ").Append(nullable);
            }
            return sb.ToString();
        }

        /// <summary>
        /// All key columns go into one PRIMARY KEY list, in column order. Each unique column gets
        /// its own UNIQUE clause. A column that is both key and unique appears in both. Example:
        /// keys ID and CODE plus unique EMAIL give PRIMARY KEY("ID", "CODE"), UNIQUE("EMAIL").
        /// </summary>
        public override string BuildTableConstraint(SqlCollection<SqlColumnDefinition> columns)
        {
            TextBuilder keys = new TextBuilder();
            TextBuilder uniques = new TextBuilder();
            TextBuilder result;
            foreach (SqlColumnDefinition column in columns)
            {
                if (column.IsKey || column.IsUnique)
                {
                    string columnName = NameFormatter.Normalize(column.ColumnName, QuotedOptions);
                    columnName = QuotedOptions.QuoteIdentifierWithDot(columnName);
                    if (column.IsKey)
                    {
                        if (keys.Length() > 0)
                        {
                            keys.Append(", ");
                        }
                        keys.Append(columnName);
                    }
                    if (column.IsUnique)
                    {
                        if (uniques.Length() > 0)
                        {
                            uniques.Append(", ");
                        }
                        uniques.Append("UNIQUE(").Append(columnName).Append(")");
                    }
                }
            }
            result = new TextBuilder();
            if (keys.Length() > 0)
            {
                result.Append("PRIMARY KEY(").Append(keys.ToString()).Append(")");
            }
            if (uniques.Length() > 0)
            {
                if (keys.Length() > 0)
                {
                    result.Append(", ");
                }
                result.Append(uniques.ToString());
            }
            // Returns null, not an empty string, when no column is a key or unique.
            if (result.Length() <= 0)
            {
                return null;
            }
            return result.ToString();
        }

        /// <summary>
        /// Creates a fresh SqlBuilder set to QuotedOptions on each call, so table names are always
        /// double-quoted, whatever options the caller's builder uses.
        /// </summary>
        private static string QuoteTable(SqlTable table)
        {
            SqlBuilder builder = SqlBuilder.CreateBuilder();
            builder.SetBuildOptions(QuotedOptions);
            return builder.BuildTable(table);
        }

        private static string QuoteColumn(string name)
        {
            name = NameFormatter.Normalize(name, QuotedOptions);
            return QuotedOptions.QuoteIdentifierWithDot(name);
        }

        /// <summary>
        /// A scale is written only when a size is present. With a scale but no size, only the type
        /// name is returned.
        /// </summary>
        private static string FormatType(string typeName, string size, string scale)
        {
            TextBuilder sb = new TextBuilder();
            sb.Append(typeName);
            if (!StringUtil.IsEmpty(size))
            {
                sb.Append("(").Append(size);
                if (!StringUtil.IsEmpty(scale))
                {
                    sb.Append(", ").Append(scale);
                }
                sb.Append(")");
            }
            return sb.ToString();
        }

        public static HanaDialect Instance = new HanaDialect();
        /// <summary>
        /// The two option sets differ only in the identifier pattern. One wraps each name in double
        /// quotes and the other leaves it bare.
        /// </summary>
        public static RebuildOptions QuotedOptions = new RebuildOptions("\"{0}\"", "?", true, false, true, false, false, false);
        public static RebuildOptions UnquotedOptions = new RebuildOptions("{0}", "?", true, false, true, false, false, false);
    }
}
