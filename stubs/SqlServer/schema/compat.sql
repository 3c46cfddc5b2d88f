-- Stand-in for SQL Server used for tries and tests: what each company database needs so that
-- PostgreSQL answers the T-SQL the program sends (PostgreSQL dialect; loaded first).
-- Connections use search_path public, pg_catalog, so the domains below win over pg_catalog.money.

-- bit columns are boolean: 1/0 assign to them, and they compare with integers.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype;
CREATE FUNCTION mssql_booleq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION mssql_boolne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION mssql_inteq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION mssql_intne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = mssql_booleq);
CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = mssql_boolne);
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = mssql_inteq);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = mssql_intne);

-- SQL Server types without a PostgreSQL namesake.
CREATE DOMAIN money AS numeric(19,4);
CREATE DOMAIN smallmoney AS numeric(10,4);
CREATE DOMAIN datetime AS timestamp(3);
CREATE DOMAIN smalldatetime AS timestamp(0);
CREATE DOMAIN ntext AS text;
CREATE DOMAIN image AS bytea;

-- datetime + int adds days; string + string concatenates.
CREATE FUNCTION mssql_adddays(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 + make_interval(days => $2)';
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = mssql_adddays);
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

CREATE FUNCTION getdate() RETURNS timestamp(3) LANGUAGE sql STABLE AS 'SELECT localtimestamp(3)';
CREATE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

-- Spellings of mixed-case names (PostgreSQL folds them to lower case): scope '' for tables,
-- columns, triggers and procedures, a procedure's name for the names in its body.
CREATE TABLE mssql_names (scope text, lname text, name text, PRIMARY KEY (scope, lname));
CREATE FUNCTION mssql_name(s text, names text[]) RETURNS void LANGUAGE sql AS $$
  INSERT INTO mssql_names SELECT DISTINCT ON (lower(x)) s, lower(x), x FROM unnest(names) x
  ON CONFLICT (scope, lname) DO UPDATE SET name = excluded.name $$;
CREATE FUNCTION mssql_spelling(n text) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT name FROM mssql_names WHERE scope = '' AND lname = n), n) $$;

-- A T-SQL trigger on several events becomes one PostgreSQL trigger per event: name, name$event.
CREATE VIEW sysobjects AS
  SELECT mssql_spelling(tgname)::varchar(128) AS name, 'TR'::char(2) AS xtype, oid::int AS id FROM pg_trigger
    WHERE NOT tgisinternal AND position('$' IN tgname) = 0
  UNION ALL
  SELECT mssql_spelling(relname), CASE relkind WHEN 'v' THEN 'V' ELSE 'U' END, oid::int FROM pg_class
    WHERE relnamespace = 'public'::regnamespace AND relkind IN ('r', 'v') AND relname NOT LIKE 'mssql%' AND relname <> 'sysobjects'
  UNION ALL
  SELECT mssql_spelling(proname), 'P', oid::int FROM pg_proc
    WHERE pronamespace = 'public'::regnamespace AND prorettype = 'refcursor'::regtype;

CREATE VIEW mssql_tables AS
  SELECT table_catalog::varchar(128) AS table_catalog, 'dbo'::varchar(128) AS table_schema,
         mssql_spelling(table_name)::varchar(128) AS table_name, table_type::varchar(10) AS table_type
  FROM information_schema.tables WHERE table_schema = 'public' AND table_name NOT LIKE 'mssql%' AND table_name <> 'sysobjects';

CREATE VIEW mssql_columns AS
  SELECT table_catalog::varchar(128) AS table_catalog, 'dbo'::varchar(128) AS table_schema,
         mssql_spelling(table_name)::varchar(128) AS table_name, mssql_spelling(column_name)::varchar(128) AS column_name,
         ordinal_position::int AS ordinal_position, is_nullable::varchar(3) AS is_nullable, data_type::varchar(128) AS data_type
  FROM information_schema.columns WHERE table_schema = 'public' AND table_name NOT LIKE 'mssql%';

CREATE FUNCTION mssql_drop_trigger(n text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record; dropped boolean := false;
BEGIN
  FOR r IN SELECT tgname, tgrelid::regclass AS rel FROM pg_trigger
           WHERE NOT tgisinternal AND (tgname = lower(n) OR starts_with(tgname, lower(n) || '$')) LOOP
    EXECUTE format('DROP TRIGGER %I ON %s', r.tgname, r.rel);
    EXECUTE format('DROP FUNCTION IF EXISTS %I()', r.tgname);
    dropped := true;
  END LOOP;
  IF NOT dropped THEN
    RAISE EXCEPTION 'Cannot drop the trigger ''%'', because it does not exist or you do not have permission.', n;
  END IF;
END $$;
