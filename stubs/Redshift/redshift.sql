-- Stands in for Redshift-only objects that the Redshift connector's (010) SQL reads, added to a
-- PostgreSQL database: '+' joining strings, and the stv_recents system view (running queries).
DROP OPERATOR IF EXISTS + (text, text);
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
CREATE OR REPLACE VIEW stv_recents AS
SELECT pid, CASE WHEN state = 'active' THEN 'Running' ELSE 'Done' END AS status, query_start AS starttime,
       (extract(epoch FROM now() - query_start) * 1000000)::bigint AS duration, usename AS user_name, query
FROM pg_stat_activity WHERE query_start IS NOT NULL;
