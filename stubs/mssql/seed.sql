-- Stand-in for Microsoft SQL Server (see README.md): a small seed of master data.
SET search_path = dbo, public;
INSERT INTO "KorisniciPrivilegije" VALUES (1, 'Magacioner'), (2, 'Poslovođa'), (3, 'Administrator');
INSERT INTO "TipoviStanica" VALUES (0, 'Nedefinisan'), (1, 'Računar'), (2, 'Mobilni terminal');
INSERT INTO "DnevnikTipoviModula" VALUES (1, 'Prijem'), (2, 'Otprema'), (3, 'Odvajanje'), (4, 'Ulaganje'), (5, 'Popis');
INSERT INTO "JediniceMere" VALUES (1, 'KOM'), (2, 'KG');
INSERT INTO "Artikli" VALUES
  (101, 'A-101', 'Šrafciger krstasti', 'A-01-01', 'B-01-01', 1, 'Za ručni rad', 'Alati d.o.o.', 'Srbija'),
  (102, 'A-102', 'Čekić 500 g', 'A-01-02', NULL, 1, 'Za ručni rad', 'Alati d.o.o.', 'Nemačka'),
  (103, 'A-103', 'Ekseri 50 mm', 'A-02-01', 'B-02-01', 2, 'Za građevinu', 'Metal a.d.', 'Italija'),
  (104, 'A-104', 'Lepak za drvo', 'A-03-01', NULL, 1, NULL, 'Hemija a.d.', 'Srbija');
INSERT INTO "BarKodovi" VALUES
  (1001, 101, '8600000001011', 1), (1002, 101, '8600000001012', 1), (1003, 102, '8600000001028', 1),
  (1004, 103, '8600000001035', 2), (1005, 104, '8600000001042', 1);
INSERT INTO "Prijemi" VALUES (1, 'PR-0001', false), (2, 'PR-0002', false), (3, 'PR-0003', true);
INSERT INTO "PrijemiRazmena" VALUES (11, 1, 101, 10), (12, 1, 102, 5), (21, 2, 103, 20), (31, 3, 104, 1);
INSERT INTO "Porudzbine" VALUES (1, 'PO-0001'), (2, 'PO-0002');
INSERT INTO "PorudzbineRazmena" VALUES (11, 1, 102, 2), (12, 1, 104, 1), (21, 2, 101, 3);
