-- For the Oracle.ManagedDataAccess stand-in: the Oracle dictionary views the Oracle connector reads,
-- over this PostgreSQL database's catalog. Kept in schema sys, which is put on the search path (as
-- Oracle's public synonyms do). Names are as PostgreSQL stores them; column_id counts 1..n per table.
CREATE SCHEMA IF NOT EXISTS sys;
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET search_path = "$user", public, sys', current_database()); END $$;
CREATE OR REPLACE VIEW sys.all_users AS
  SELECT schema_name::varchar AS username FROM information_schema.schemata;
CREATE OR REPLACE VIEW sys.all_tables AS
  SELECT table_schema::varchar AS owner, table_name::varchar FROM information_schema.tables WHERE table_type = 'BASE TABLE';
CREATE OR REPLACE VIEW sys.all_views AS
  SELECT table_schema::varchar AS owner, table_name::varchar AS view_name FROM information_schema.views;
CREATE OR REPLACE VIEW sys.all_tab_cols AS
  SELECT table_schema::varchar AS owner, table_name::varchar, column_name::varchar, data_type::varchar,
         coalesce(character_maximum_length, numeric_precision, datetime_precision, 0)::int AS data_length,
         row_number() OVER (PARTITION BY table_schema, table_name ORDER BY ordinal_position)::int AS column_id
  FROM information_schema.columns;
CREATE OR REPLACE VIEW sys.all_tab_columns AS SELECT * FROM sys.all_tab_cols;
