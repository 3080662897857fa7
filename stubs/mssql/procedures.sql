-- Stand-in for Microsoft SQL Server (see README.md): the stored procedures the library calls,
-- as PostgreSQL functions of the same names. OUT parameters answer the procedures' OUTPUT
-- parameters; a function returning refcursors answers with one result set per cursor.
SET search_path = dbo, public;

CREATE FUNCTION "ZavediNovuStanicu"("IDSTN" uuid, "computerName" text, "nazivStanice" text, "sttpID" tinyint,
  OUT "stnID" smallint) LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
  SELECT s."stnID" INTO "stnID" FROM "Stanice" s WHERE s."IDSTN" = $1;
  IF NOT FOUND THEN
    INSERT INTO "Stanice"("IDSTN", "computerName", "nazivStanice", "aktivna", "sttpID")
    VALUES ($1, $2, $3, true, $4) RETURNING "stnID" INTO "stnID";
  END IF;
END $$;

CREATE FUNCTION "AuthStanicu"("IDSTN" uuid, "sttpID" tinyint, OUT "stnID" smallint, OUT "computerName" text,
  OUT "nazivStanice" text, OUT "stnACTlogID" int) LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE v smallint;
BEGIN
  SELECT s."stnID", s."computerName", s."nazivStanice" INTO v, "computerName", "nazivStanice"
  FROM "Stanice" s WHERE s."IDSTN" = $1 AND s."sttpID" = $2 AND s."aktivna";
  IF FOUND THEN
    "stnID" := v;
    INSERT INTO "DnevnikAktivacijeStanica"("stnID") VALUES (v) RETURNING "stnACTlogID" INTO "stnACTlogID";
  END IF;
END $$;

CREATE FUNCTION "StationNameChange"("stnID" smallint, "computerName" text, "nazivStanice" text)
  RETURNS void LANGUAGE sql AS $$
  UPDATE "Stanice" SET "computerName" = $2 WHERE "stnID" = $1;
$$;

CREATE FUNCTION "DeauthStanicu"("stnID" smallint, "stnACTlogID" int, OUT "logoutOK" boolean) LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
  UPDATE "DnevnikAktivacijeStanica" SET "tzavrseno" = localtimestamp
  WHERE "stnACTlogID" = $2 AND "stnID" = $1 AND "tzavrseno" IS NULL;
  "logoutOK" := FOUND;
END $$;

CREATE FUNCTION "AuthUser"("login" text, "phash" text, "privID" tinyint, "stnACTlogID" int,
  OUT "uID" smallint, OUT "ime" text, OUT "stkLogID" int) LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE v smallint;
BEGIN
  SELECT k."uID", k."ime" INTO v, "ime" FROM "Korisnici" k
  WHERE k."login" = $1 AND k."phash" = $2 AND k."privID" >= $3;
  IF NOT FOUND THEN RETURN; END IF;
  "uID" := v;
  IF $4 IS NOT NULL THEN
    SELECT d."stkLogID" INTO "stkLogID" FROM "DnevnikPristupaSistemu" d
    WHERE d."uID" = v AND d."stnACTlogID" = $4 AND d."tzavrseno" IS NULL;
    IF NOT FOUND THEN
      INSERT INTO "DnevnikPristupaSistemu"("uID", "stnACTlogID") VALUES (v, $4) RETURNING "stkLogID" INTO "stkLogID";
    END IF;
  END IF;
END $$;

CREATE FUNCTION "DeauthUser"("uID" smallint, "stkLogID" int, "stnACTlogID" int, OUT "logoutOK" boolean)
  LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
  UPDATE "DnevnikPristupaSistemu" SET "tzavrseno" = localtimestamp
  WHERE "stkLogID" = $2 AND "uID" = $1 AND "stnACTlogID" IS NOT DISTINCT FROM $3 AND "tzavrseno" IS NULL;
  "logoutOK" := FOUND;
  UPDATE "DnevnikModula" SET "tzavrseno" = localtimestamp WHERE "stkLogID" = $2 AND "tzavrseno" IS NULL;
END $$;

CREATE FUNCTION "AuthModul"("stkLogID" int, "tmTipID" smallint, OUT "stmodLogID" int) LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
  IF EXISTS (SELECT 1 FROM "DnevnikPristupaSistemu" WHERE "stkLogID" = $1 AND "tzavrseno" IS NULL) THEN
    INSERT INTO "DnevnikModula"("stkLogID", "tmTipID") VALUES ($1, $2) RETURNING "stmodLogID" INTO "stmodLogID";
  END IF;
END $$;

CREATE FUNCTION "DeauthModul"("stmodLogID" int, "stkLogID" int, "tmTipID" smallint, OUT "logoutOK" boolean)
  LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
  UPDATE "DnevnikModula" SET "tzavrseno" = localtimestamp
  WHERE "stmodLogID" = $1 AND "stkLogID" = $2 AND "tmTipID" = $3 AND "tzavrseno" IS NULL;
  "logoutOK" := FOUND;
END $$;

CREATE FUNCTION "SELVARO_P_FindBarcode"("barkod" text, OUT "barkodID" int, OUT "artID" int, OUT "jmID" smallint)
  LANGUAGE sql AS $$
  SELECT b."barkodID", b."artID", b."jmID" FROM "BarKodovi" b WHERE b."barkod" = $1;
$$;

CREATE FUNCTION "SELVARO_P_FindBarcodesByArtID"("artID" int)
  RETURNS TABLE("barkod" text, "barkodID" int, "artID" int, "jmID" smallint) LANGUAGE sql AS $$
  SELECT b."barkod", b."barkodID", b."artID", b."jmID" FROM "BarKodovi" b WHERE b."artID" = $1 ORDER BY b."barkodID";
$$;

-- The label of an article for the given unit (kodJID).
CREATE FUNCTION "SELVARO_P_GetDeklaracijaByArtID"("artID" int, "kodJID" smallint)
  RETURNS TABLE("artID" int, "artikal" text, "opis" text, "adrpolice" text, "adrpolice2" text, "ProizvOpis" text,
                "dobavljac" text, "drzava" text, "kodJID" smallint) LANGUAGE sql AS $$
  SELECT a."artID", a."artikal", a."opis", a."adrpolice", a."adrpolice2", a."ProizvOpis",
         a."nazivDobavljaca", a."nazivDrzave", $2 FROM "Artikli" a WHERE a."artID" = $1;
$$;

-- One label per article on the open receipts.
CREATE FUNCTION "SELVARO_P_PribaviDeklZaSveArt"()
  RETURNS TABLE("artID" int, "artikal" text, "opis" text, "adrpolice" text, "adrpolice2" text, "ProizvOpis" text,
                "nazivDobavljaca" text, "nazivDrzave" text, "barkod" text) LANGUAGE sql AS $$
  SELECT a."artID", a."artikal", a."opis", a."adrpolice", a."adrpolice2", a."ProizvOpis", a."nazivDobavljaca",
         a."nazivDrzave", (SELECT min(b."barkod") FROM "BarKodovi" b WHERE b."artID" = a."artID")
  FROM "Artikli" a
  WHERE a."artID" IN (SELECT r."artID" FROM "PrijemiRazmena" r JOIN "Prijemi" p ON p."prID" = r."prID" WHERE NOT p."zatvoren")
  ORDER BY a."artID";
$$;

CREATE FUNCTION "SELVARO_P_RegistrujDeklaracijuPrijema"("barkodID" int DEFAULT NULL, "praID" int DEFAULT NULL,
  "kopija" smallint DEFAULT NULL, "timestamp" timestamp DEFAULT NULL, "printed" boolean DEFAULT NULL, OUT "dkID" int)
  LANGUAGE sql AS $$
  INSERT INTO "DeklaracijePrijema"("barkodID", "praID", "kopija", "timestamp", "printed")
  VALUES ($1, $2, $3, $4, $5) RETURNING "dkID";
$$;

-- Hands the stocktake's counted lines to the ERP's journal.
CREATE FUNCTION "SELVARO_P_S_ZakljuciPopis_NAV"("popID" int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO "NAV_PopisDnevnik"("popID", "artikal", "adrpolice", "kolicina")
  SELECT l."popID", a."artikal", l."adrpolice", l."kolicina"
  FROM "PopisiLinijeZadaci" l JOIN "Artikli" a ON a."artID" = l."artID"
  WHERE l."popID" = $1 AND l."kolicina" IS NOT NULL ORDER BY l."popaID";
$$;

CREATE FUNCTION "SELVARO_P_S_PopPopsPoplStn_getMaxV"("pollPopisi" boolean, "pollPopisiStanice" boolean,
  "pollLinijePopisa" boolean, "pollStanice" boolean,
  OUT "vPopisi" bytea, OUT "vPopisiStanice" bytea, OUT "vLinijePopisa" bytea, OUT "vStanice" bytea,
  OUT "lcPopisi" int, OUT "lcPopisiStanice" int, OUT "lcLinijePopisa" int, OUT "lcStanice" int) LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE zero bytea := '\x0000000000000000';
BEGIN
  IF $1 THEN SELECT coalesce(max("version"), zero), count(*) INTO "vPopisi", "lcPopisi" FROM "Popisi"; END IF;
  IF $2 THEN SELECT coalesce(max("version"), zero), count(*) INTO "vPopisiStanice", "lcPopisiStanice" FROM "PopisiStanice"; END IF;
  IF $3 THEN SELECT coalesce(max("version"), zero), count(*) INTO "vLinijePopisa", "lcLinijePopisa" FROM "PopisiLinijeZadaci"; END IF;
  IF $4 THEN SELECT coalesce(max("version"), zero), count(*) INTO "vStanice", "lcStanice" FROM "Stanice"; END IF;
END $$;

-- The change procedures: first the ids of the rows whose version is above the threshold, then the
-- table's row count.
CREATE FUNCTION changed_rows(tbl text, ids text, vthreshold bytea) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE changed refcursor; cnt refcursor;
BEGIN
  OPEN changed FOR EXECUTE format('SELECT %s FROM %I WHERE "version" > $1 ORDER BY %s', ids, tbl, ids) USING vthreshold;
  RETURN NEXT changed;
  OPEN cnt FOR EXECUTE format('SELECT count(*)::int FROM %I', tbl);
  RETURN NEXT cnt;
END $$;
CREATE FUNCTION "SELVARO_P_S_GetChanged_Popisi"("vthreshold" bytea) RETURNS SETOF refcursor LANGUAGE sql AS
  $$ SELECT changed_rows('Popisi', '"popID"', $1) $$;
CREATE FUNCTION "SELVARO_P_S_GetChanged_PopisiStanice"("vthreshold" bytea) RETURNS SETOF refcursor LANGUAGE sql AS
  $$ SELECT changed_rows('PopisiStanice', '"popID", "stnID"', $1) $$;
CREATE FUNCTION "SELVARO_P_S_GetChanged_PopisiLinijeZadaci"("vthreshold" bytea) RETURNS SETOF refcursor LANGUAGE sql AS
  $$ SELECT changed_rows('PopisiLinijeZadaci', '"popaID"', $1) $$;
CREATE FUNCTION "SELVARO_P_S_GetChanged_Stanice"("vthreshold" bytea) RETURNS SETOF refcursor LANGUAGE sql AS
  $$ SELECT changed_rows('Stanice', '"stnID"::int', $1) $$;
