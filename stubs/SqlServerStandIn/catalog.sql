-- The SQL Server catalogue that src/Database/MSSQL.cs reads, made for the SQL Server stand-in out of
-- PostgreSQL's own catalogue. Run once on template1 before the databases are made, so that every
-- database has it. Flags are integers, as the tool window compares them with "1" and "0".
CREATE SCHEMA dbo;

-- Objects: U user table, V view, S system table, P procedure, FN scalar function, TF set-returning
-- function, TR trigger, C check constraint, D default.
CREATE VIEW dbo.sysobjects AS
SELECT c.oid::int AS id, c.relname::text AS name,
       CASE WHEN n.nspname IN ('pg_catalog', 'information_schema') THEN 'S'
            WHEN c.relkind IN ('v', 'm') THEN 'V' ELSE 'U' END AS xtype,
       0 AS parent_obj
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE n.nspname NOT IN ('dbo', 'pg_toast')
  AND (c.relkind IN ('r', 'p') OR (c.relkind IN ('v', 'm') AND n.nspname NOT IN ('pg_catalog', 'information_schema')))
UNION ALL
SELECT p.oid::int, p.proname::text,
       CASE WHEN p.prokind = 'p' THEN 'P' WHEN p.proretset THEN 'TF' ELSE 'FN' END, 0
FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'dbo')
  AND p.prokind IN ('f', 'p') AND p.prorettype <> 'trigger'::regtype
UNION ALL
SELECT t.oid::int, t.tgname::text, 'TR', t.tgrelid::int FROM pg_trigger t WHERE NOT t.tgisinternal
UNION ALL
SELECT k.oid::int, k.conname::text, 'C', k.conrelid::int FROM pg_constraint k WHERE k.contype = 'c' AND k.conrelid <> 0
UNION ALL
SELECT d.oid::int, 'DF_' || c.relname || '_' || a.attname, 'D', d.adrelid::int
FROM pg_attrdef d JOIN pg_class c ON c.oid = d.adrelid
JOIN pg_attribute a ON a.attrelid = d.adrelid AND a.attnum = d.adnum;

-- Definitions of routines, views and triggers.
CREATE VIEW dbo.syscomments AS
SELECT p.oid::int AS id, pg_get_functiondef(p.oid) AS text
FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema') AND p.prokind IN ('f', 'p')
UNION ALL
SELECT c.oid::int, 'CREATE VIEW ' || quote_ident(n.nspname) || '.' || quote_ident(c.relname) || ' AS' || chr(10) || pg_get_viewdef(c.oid)
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE c.relkind = 'v' AND n.nspname NOT IN ('pg_catalog', 'information_schema')
UNION ALL
SELECT t.oid::int, pg_get_triggerdef(t.oid) FROM pg_trigger t WHERE NOT t.tgisinternal;

-- Roles that can log in are SQL Server users, the others roles.
CREATE VIEW dbo.sysusers AS
SELECT rolname::text AS name, CASE WHEN rolcanlogin THEN 1 ELSE 0 END AS issqluser, 0 AS isntuser,
       CASE WHEN rolcanlogin THEN 0 ELSE 1 END AS issqlrole, 0 AS isapprole
FROM pg_roles;

CREATE VIEW dbo.sysconstraints AS
SELECT k.oid::int AS constid, k.conrelid::int AS id, COALESCE(k.conkey[1], 0)::int AS colid
FROM pg_constraint k WHERE k.contype = 'c' AND k.conrelid <> 0
UNION ALL
SELECT d.oid::int, d.adrelid::int, d.adnum::int FROM pg_attrdef d;

-- id depends on depid: a view on its tables, a trigger on its table, a routine with a SQL-standard
-- body on the tables it names.
CREATE VIEW dbo.sysdepends AS
SELECT r.ev_class::int AS id, d.refobjid::int AS depid
FROM pg_depend d JOIN pg_rewrite r ON d.classid = 'pg_rewrite'::regclass AND d.objid = r.oid
WHERE d.refclassid = 'pg_class'::regclass AND d.refobjid <> r.ev_class
UNION ALL
SELECT d.objid::int, d.refobjid::int FROM pg_depend d
WHERE d.classid IN ('pg_trigger'::regclass, 'pg_proc'::regclass) AND d.refclassid = 'pg_class'::regclass;

CREATE FUNCTION dbo.sp_databases() RETURNS TABLE (database_name text, database_size int, remarks text)
LANGUAGE sql AS $$
    SELECT datname::text, NULL::int, NULL::text FROM pg_database WHERE NOT datistemplate ORDER BY datname
$$;

CREATE FUNCTION dbo.sp_columns(table_name text)
RETURNS TABLE (column_name text, type_name text, "precision" int, nullable int)
LANGUAGE sql AS $$
    SELECT c.column_name::text, c.data_type::text,
           COALESCE(c.character_maximum_length, c.numeric_precision, c.datetime_precision)::int,
           CASE WHEN c.is_nullable = 'YES' THEN 1 ELSE 0 END
    FROM information_schema.columns c
    WHERE c.table_name = $1 AND c.table_schema NOT IN ('pg_catalog', 'information_schema', 'dbo')
    ORDER BY c.table_schema, c.ordinal_position
$$;

CREATE FUNCTION dbo.sp_helptrigger(tabname text) RETURNS TABLE (trigger_name text)
LANGUAGE sql AS $$
    SELECT tgname::text FROM pg_trigger WHERE tgrelid = to_regclass($1) AND NOT tgisinternal ORDER BY 1
$$;

CREATE FUNCTION dbo.sp_helpindex(objname text) RETURNS TABLE (index_name text)
LANGUAGE sql AS $$
    SELECT c.relname::text FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid
    WHERE i.indrelid = to_regclass($1) ORDER BY 1
$$;

-- INFORMATION_SCHEMA as SQL Server gives it: the database's own schemas only, and a parameter's
-- SPECIFIC_NAME is its routine's name.
ALTER VIEW information_schema.tables RENAME TO tables_all;
CREATE VIEW information_schema.tables AS
SELECT * FROM information_schema.tables_all
WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'dbo');

ALTER VIEW information_schema.views RENAME TO views_all;
CREATE VIEW information_schema.views AS
SELECT * FROM information_schema.views_all
WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'dbo');

ALTER VIEW information_schema.parameters RENAME TO parameters_all;
CREATE VIEW information_schema.parameters AS
SELECT p.specific_catalog, p.specific_schema, r.routine_name AS specific_name, p.ordinal_position,
       p.parameter_mode, p.is_result, p.as_locator, '@' || p.parameter_name AS parameter_name, p.data_type,
       p.character_maximum_length, p.numeric_precision, p.numeric_scale
FROM information_schema.parameters_all p
JOIN information_schema.routines r ON r.specific_schema = p.specific_schema AND r.specific_name = p.specific_name
WHERE p.specific_schema NOT IN ('pg_catalog', 'information_schema', 'dbo');
