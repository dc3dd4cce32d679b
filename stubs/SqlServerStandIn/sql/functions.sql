-- Part of the SQL Server stand-in (not the real server): the T-SQL functions and operators that
-- PostgreSQL can define itself, so the rewriter need not touch them, and INFORMATION_SCHEMA views
-- shaped like SQL Server's (schema dbo, its type names), read as mssql_columns / mssql_tables.

-- GETDATE(): local date and time of the statement, as SQL Server's (not the transaction start).
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql VOLATILE AS 'SELECT clock_timestamp()::timestamp';

-- STUFF(s, start, length, replacement): NULL when start is outside the string, as in T-SQL.
CREATE FUNCTION stuff(s text, start int, len int, repl text) RETURNS text LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN start < 1 OR start > length(s) THEN NULL ELSE overlay(s placing repl from start for len) END';

-- String concatenation with +: NULL when either side is NULL, as textcat.
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

CREATE VIEW mssql_columns AS
SELECT table_catalog::text AS table_catalog,
       CASE table_schema WHEN 'public' THEN 'dbo' ELSE table_schema::text END AS table_schema,
       table_name::text AS table_name, column_name::text AS column_name,
       ordinal_position::int AS ordinal_position, column_default::text AS column_default,
       CASE is_nullable WHEN 'YES' THEN 'YES' ELSE 'NO' END AS is_nullable,
       CASE data_type WHEN 'integer' THEN 'int' WHEN 'character varying' THEN 'varchar'
                      WHEN 'character' THEN 'char' WHEN 'timestamp without time zone' THEN 'datetime'
                      WHEN 'timestamp with time zone' THEN 'datetimeoffset' WHEN 'numeric' THEN 'decimal'
                      WHEN 'double precision' THEN 'float' WHEN 'boolean' THEN 'bit'
                      WHEN 'bytea' THEN 'varbinary' ELSE data_type::text END AS data_type,
       character_maximum_length::int AS character_maximum_length,
       numeric_precision::int AS numeric_precision, numeric_scale::int AS numeric_scale
FROM information_schema.columns
WHERE table_schema NOT IN ('pg_catalog', 'information_schema') AND table_name NOT LIKE 'mssql\_%';

CREATE VIEW mssql_tables AS
SELECT table_catalog::text AS table_catalog,
       CASE table_schema WHEN 'public' THEN 'dbo' ELSE table_schema::text END AS table_schema,
       table_name::text AS table_name,
       CASE table_type WHEN 'VIEW' THEN 'VIEW' ELSE 'BASE TABLE' END AS table_type
FROM information_schema.tables
WHERE table_schema NOT IN ('pg_catalog', 'information_schema') AND table_name NOT LIKE 'mssql\_%';
