-- Stand-in for Microsoft SQL Server (see README.md): SQL Server's types that PostgreSQL lacks.
-- tinyint: a 1-byte-range integer type of its own, so that result columns keep their type.
CREATE TYPE tinyint;
CREATE FUNCTION tinyint_in(cstring) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2in';
CREATE FUNCTION tinyint_out(tinyint) RETURNS cstring LANGUAGE internal IMMUTABLE STRICT AS 'int2out';
CREATE FUNCTION tinyint_recv(internal) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2recv';
CREATE FUNCTION tinyint_send(tinyint) RETURNS bytea LANGUAGE internal IMMUTABLE STRICT AS 'int2send';
CREATE TYPE tinyint (INPUT = tinyint_in, OUTPUT = tinyint_out, RECEIVE = tinyint_recv, SEND = tinyint_send,
  INTERNALLENGTH = 2, PASSEDBYVALUE, ALIGNMENT = int2, CATEGORY = 'N');
CREATE FUNCTION tinyint(integer) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'i4toi2';
CREATE FUNCTION int4(tinyint) RETURNS integer LANGUAGE internal IMMUTABLE STRICT AS 'i2toi4';
CREATE CAST (tinyint AS smallint) WITHOUT FUNCTION AS IMPLICIT;
CREATE CAST (smallint AS tinyint) WITHOUT FUNCTION AS ASSIGNMENT;
CREATE CAST (tinyint AS integer) WITH FUNCTION int4(tinyint) AS ASSIGNMENT;
CREATE CAST (integer AS tinyint) WITH FUNCTION tinyint(integer) AS ASSIGNMENT;
CREATE FUNCTION tinyint_lt(tinyint, tinyint) RETURNS boolean LANGUAGE internal IMMUTABLE STRICT AS 'int2lt';
CREATE FUNCTION tinyint_le(tinyint, tinyint) RETURNS boolean LANGUAGE internal IMMUTABLE STRICT AS 'int2le';
CREATE FUNCTION tinyint_eq(tinyint, tinyint) RETURNS boolean LANGUAGE internal IMMUTABLE STRICT AS 'int2eq';
CREATE FUNCTION tinyint_ge(tinyint, tinyint) RETURNS boolean LANGUAGE internal IMMUTABLE STRICT AS 'int2ge';
CREATE FUNCTION tinyint_gt(tinyint, tinyint) RETURNS boolean LANGUAGE internal IMMUTABLE STRICT AS 'int2gt';
CREATE FUNCTION tinyint_ne(tinyint, tinyint) RETURNS boolean LANGUAGE internal IMMUTABLE STRICT AS 'int2ne';
CREATE FUNCTION tinyint_cmp(tinyint, tinyint) RETURNS integer LANGUAGE internal IMMUTABLE STRICT AS 'btint2cmp';
CREATE FUNCTION tinyint_larger(tinyint, tinyint) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2larger';
CREATE FUNCTION tinyint_smaller(tinyint, tinyint) RETURNS tinyint LANGUAGE internal IMMUTABLE STRICT AS 'int2smaller';
CREATE OPERATOR < (LEFTARG = tinyint, RIGHTARG = tinyint, FUNCTION = tinyint_lt);
CREATE OPERATOR <= (LEFTARG = tinyint, RIGHTARG = tinyint, FUNCTION = tinyint_le);
CREATE OPERATOR = (LEFTARG = tinyint, RIGHTARG = tinyint, FUNCTION = tinyint_eq, HASHES, MERGES);
CREATE OPERATOR >= (LEFTARG = tinyint, RIGHTARG = tinyint, FUNCTION = tinyint_ge);
CREATE OPERATOR > (LEFTARG = tinyint, RIGHTARG = tinyint, FUNCTION = tinyint_gt);
CREATE OPERATOR <> (LEFTARG = tinyint, RIGHTARG = tinyint, FUNCTION = tinyint_ne);
CREATE OPERATOR CLASS tinyint_ops DEFAULT FOR TYPE tinyint USING btree AS
  OPERATOR 1 <, OPERATOR 2 <=, OPERATOR 3 =, OPERATOR 4 >=, OPERATOR 5 >, FUNCTION 1 tinyint_cmp(tinyint, tinyint);
CREATE AGGREGATE max(tinyint) (SFUNC = tinyint_larger, STYPE = tinyint);
CREATE AGGREGATE min(tinyint) (SFUNC = tinyint_smaller, STYPE = tinyint);

-- bit is boolean; T-SQL compares bits with 1 and 0.
CREATE FUNCTION int_eq_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION int_ne_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS 'SELECT ($1 <> 0) <> $2';
CREATE FUNCTION bool_ne_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1 <> ($2 <> 0)';
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = int_eq_bool);
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bool_eq_int);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = int_ne_bool);
CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bool_ne_int);

-- rowversion: 8 bytes, big-endian, higher than all before; MAX and MIN over it.
CREATE SEQUENCE rowversion_seq;
CREATE FUNCTION set_rowversion() RETURNS trigger LANGUAGE plpgsql AS
$$ BEGIN NEW."version" := int8send(nextval('rowversion_seq')); RETURN NEW; END $$;
CREATE FUNCTION bytea_larger(bytea, bytea) RETURNS bytea LANGUAGE sql IMMUTABLE STRICT AS 'SELECT CASE WHEN $1 > $2 THEN $1 ELSE $2 END';
CREATE FUNCTION bytea_smaller(bytea, bytea) RETURNS bytea LANGUAGE sql IMMUTABLE STRICT AS 'SELECT CASE WHEN $1 < $2 THEN $1 ELSE $2 END';
CREATE AGGREGATE max(bytea) (SFUNC = bytea_larger, STYPE = bytea);
CREATE AGGREGATE min(bytea) (SFUNC = bytea_smaller, STYPE = bytea);
