/*
 * The tests build values in memory and compare derived properties against hand-worked numbers and
 * fixed strings. Validators keep an Errors list across calls, and the scoring types add up from
 * PTuple to SkupPodataka to PKorisnik. The model conversions go in both directions, and the
 * helpers compose connection strings, file names and status labels. Only the file-name test
 * touches the disk, in a fresh temporary directory.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.IO;
using SolviTec.DataFactories;
using SolviTec.FileIO;
using SolviTec.Performanse;
using SolviTec.Popis;
using SolviTec.StaniceData;
using SolviTec.Zadaci;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// The jobs that need no database: validation, scoring, conversions, names.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void FieldValidatorNamesTheEmptyField()
        {
            // NazivPolja is inserted into the error message, as the expected "Polje Login nije
            // popunjeno." shows.
            var v = new KorisniciValidation.GeneralValidator { NazivPolja = "Login" };
            Assert.True(v.Validate("pera"));
            Assert.True(v.isValid);
            // A string of only spaces counts as empty, just as null does.
            Assert.False(v.Validate("   "));
            Assert.False(new KorisniciValidation.GeneralValidator().Validate(null));
            // Errors holds one message: the passing "pera" call added none, and the null check ran
            // on a separate validator.
            Assert.Equal(new[] { "Polje Login nije popunjeno." }, v.Errors);
        }

        [Fact]
        public void PasswordValidatorStopsAtFirstFailureAndKeepsErrors()
        {
            // One validator is reused for four calls. Each failing call appends exactly one
            // message, in call order, and isValid reflects the last call.
            var v = new KorisniciValidation.PasswordValidator();
            Assert.True(v.Validate("12345678", "12345678"));
            Assert.False(v.Validate("", "12345678"));
            Assert.False(v.Validate("12345678", "12345679"));
            // Matching seven-character passwords fail only on length, while eight characters pass,
            // so the shortest accepted length is 8.
            Assert.False(v.Validate("1234567", "1234567"));
            Assert.Equal(new[] { "Nisu popunjene lozinke.", "Lozinke se ne slažu.", "Lozinka mora biti duža od 7 karaktera." }, v.Errors);
            Assert.False(v.isValid);
        }

        [Fact]
        public void ScoringSumsPointsOfMeasuresAndUsers()
        {
            // The expected values match these sums: ispunjeno × koef_i = 30 × 0.5 = 15, ispunjeno
            // / zadato = 30 / 40 = 0.75, 0.75 × koef_i_p 2 = 1.5, and vreme 5400 / 3600 = 1.5
            // hours.
            var picks = new PTuple { zadato = 40, ispunjeno = 30, koef_i = 0.5M, koef_i_p = 2, vreme = 5400 };
            Assert.Equal(15M, picks.poen);
            Assert.Equal(1.5M, picks.poen_p);
            Assert.Equal(0.75M, picks.ispunjeno_p);
            Assert.Equal(1.5M, picks.vremeH);
            Assert.Equal(15M, picks.isp_po_satu);

            var set = new SkupPodataka
            {
                BrojPikova = picks,
                Masa = new PTuple { ispunjeno = 5, koef_i = 0.5M },
                BrojLinija = new PTuple { ispunjeno = 1, koef_i = 1 },
                Kolicina = new PTuple { ispunjeno = 100, koef_i = 1 }
            };
            // The expected 18.5 equals the picks' 15, plus Masa's 5 × 0.5 = 2.5, plus BrojLinija's
            // 1 × 1 = 1.
            Assert.Equal(18.5M, set.zbirPoena);

            var user = new PKorisnik { UlazStanica = set, PopisTerminal = new SkupPodataka { Masa = new PTuple { ispunjeno = 3, koef_i = 1 } } };
            // The user's 21.5 is UlazStanica's 18.5 plus PopisTerminal's 3 × 1. A user with no
            // sets at all scores 0 rather than failing.
            Assert.Equal(21.5M, user.totalPoints);
            Assert.Equal(0M, new PKorisnik().totalPoints);
        }

        [Fact]
        public void ScoringGuardsMissingAndZeroValues()
        {
            // Zero zadato and zero vreme yield 0 instead of a division by zero, while a default
            // PTuple reports no hours at all (null).
            var none = new PTuple { zadato = 0, ispunjeno = 10, koef_i_p = 2, vreme = 0 };
            Assert.Equal(0M, none.poen);
            Assert.Equal(0M, none.poen_p);
            Assert.Equal(0M, none.ispunjeno_p);
            Assert.Equal(0M, none.isp_po_satu);
            Assert.Null(new PTuple().vremeH);
            Assert.Equal(0M, new SkupPodataka().zbirPoena);
        }

        [Fact]
        public void KoeficijentClampsAndNamesItself()
        {
            // The value setter clamps to the range from -1,000,000 to 1,000,000. For example,
            // 2,500,000 is stored as 1,000,000, while 12.5 is kept as is.
            var k = new Koeficijent { index = 3, value = 2500000M };
            Assert.Equal(1000000M, k.value);
            k.value = -2500000M;
            Assert.Equal(-1000000M, k.value);
            k.value = 12.5M;
            Assert.Equal(12.5M, k.value);
            // ToString gives "K" followed by the index, or "-" for a default instance.
            Assert.Equal("K3", k.ToString());
            Assert.Equal("-", new Koeficijent().ToString());
        }

        [Fact]
        public void StanicaModelConvertsBothWays()
        {
            var guid = Guid.NewGuid();
            var row = new Stanice { stnID = 7, IDSTN = guid, computerName = "PC7", nazivStanice = "Prijem 1", aktivna = true, sttpID = 2, version = new byte[8] };
            // An explicit cast converts in each direction. sttpID 2 maps to MTERMINAL, and the
            // version array is the same reference, not a copy.
            var model = (StanicaModel)row;
            Assert.Equal(TIPOVISTANICA.MTERMINAL, model.TipStanice);
            Assert.Same(row.version, model.version);
            var back = (Stanice)model;
            Assert.Equal(new object[] { (short)7, guid, "PC7", "Prijem 1", true, (byte?)2 },
                new object[] { back.stnID, back.IDSTN, back.computerName, back.nazivStanice, back.aktivna, back.sttpID });
            // A null input converts to null in both directions.
            Assert.Null((StanicaModel)(Stanice)null);
            Assert.Null((Stanice)(StanicaModel)null);
        }

        [Fact]
        public void StanicaModelTypeFollowsSttpIDAndNotifiesBoth()
        {
            // Setting TipStanice also writes sttpID (RACUNAR gives 1) and raises PropertyChanged
            // for TipStanice first, then for sttpID.
            var model = new StanicaModel();
            Assert.Equal(TIPOVISTANICA.NEDEFINISAN, model.TipStanice);
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            model.TipStanice = TIPOVISTANICA.RACUNAR;
            Assert.Equal((byte?)1, model.sttpID);
            Assert.Equal(new[] { "TipStanice", "sttpID" }, changed);
        }

        [Fact]
        public void StationTypesHaveLabels()
        {
            Assert.Equal("Nedefinisan", TIPOVISTANICA.NEDEFINISAN.Description());
            Assert.Equal("Računar", TIPOVISTANICA.RACUNAR.Description());
            Assert.Equal("Mobilni terminal", TIPOVISTANICA.MTERMINAL.Description());
            // An enum value with no defined member gets an empty label.
            Assert.Equal("", ((TIPOVISTANICA)9).Description());
        }

        [Fact]
        public void ConnectionStringsComposeSqlAndEntityForms()
        {
            // The composed string is parsed back with SqlConnectionStringBuilder to check each
            // part. A null database name becomes an empty InitialCatalog, and pooling and
            // encryption are off.
            var sql = new SqlConnectionStringBuilder(ConnectionStrings.composeSQLconSTR("127.0.0.1,1433", null, "u", "p", 12, "SELVARO2"));
            Assert.Equal("127.0.0.1,1433", sql.DataSource);
            Assert.Equal("", sql.InitialCatalog);
            Assert.Equal("u", sql.UserID);
            Assert.Equal("p", sql.Password);
            Assert.Equal(12, sql.ConnectTimeout);
            Assert.Equal("SELVARO2", sql.ApplicationName);
            Assert.False(sql.Pooling);
            Assert.False(sql.Encrypt);

            // composeConSTR wraps the SQL string into an Entity Framework connection string with
            // the SqlClient provider and three metadata resources. A null input returns null.
            var ef = new EntityConnectionStringBuilder(ConnectionStrings.composeConSTR(sql.ToString()));
            Assert.Equal("System.Data.SqlClient", ef.Provider);
            Assert.Equal("res://*/SELVAROEntities.csdl|res://*/SELVAROEntities.ssdl|res://*/SELVAROEntities.msl", ef.Metadata);
            Assert.Equal(sql.ToString(), ef.ProviderConnectionString);
            Assert.Null(ConnectionStrings.composeConSTR(null));
        }

        [Fact]
        public void DataFileNamesAreStampedCleanedAndIncremented()
        {
            // A fresh directory per run ensures no file from an earlier run makes the name get a
            // counter.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var date = new DateTime(2026, 3, 4, 5, 6, 7);
            // The ':' and '?' characters are removed, and the station ID plus a yyyyMMdd HHmmss
            // stamp are inserted before the extension.
            string first = FileUtils.incrementFileName(dir, "po:pis?.csv", date);
            Assert.Equal(dir + "\\popis " + AAA.AppCredentials.stationID + " 20260304 050607.csv", first);
            File.WriteAllText(first, "");
            // Once the first name exists, "(0)" is appended. A trailing backslash on the directory
            // gives the same path.
            Assert.Equal(dir + "\\popis " + AAA.AppCredentials.stationID + " 20260304 050607(0).csv", FileUtils.incrementFileName(dir + "\\", "po:pis?.csv", date));
            Assert.Null(FileUtils.incrementFileName(null, "x.csv", date));
        }

        [Fact]
        public void OrderTaskStatusNamesTheHighestStatus()
        {
            // A default aggregate and 0/0 both read "Nov". A spread of 0 to 200 gives null, and a
            // minStatus with no maxStatus gives "GREŠKA".
            Assert.Equal("Nov", new PorudzbineZadaciAgregat().status);
            Assert.Equal("Nov", new PorudzbineZadaciAgregat { minStatus = 0, maxStatus = 0 }.status);
            Assert.Null(new PorudzbineZadaciAgregat { minStatus = 0, maxStatus = 200 }.status);
            Assert.Equal("GREŠKA", new PorudzbineZadaciAgregat { minStatus = 0 }.status);
        }

        [Fact]
        public void ChangeNoticesCountAsProcessedUnlessAHandlerSaysOtherwise()
        {
            // Both change-args types start with ChangesProcessed true, and a handler clears it by
            // assigning false.
            var zadaci = new ZadaciChangeArgs { changeFlags = ZadaciChangePoller.CHANGED_ENTITY.porudzbine | ZadaciChangePoller.CHANGED_ENTITY.ostaci };
            Assert.True(zadaci.ChangesProcessed);
            zadaci.ChangesProcessed = false;
            Assert.False(zadaci.ChangesProcessed);
            Assert.True(new PopisChangeArgs().ChangesProcessed);
        }

        [Fact]
        public void StationSummaryShowsItsNameOrAPlaceholder()
        {
            // A missing name falls back to "BEZ NAZIVA".
            Assert.Equal("Prijem 1", new StaniceAgregat { nazivStanice = "Prijem 1" }.ToString());
            Assert.Equal("BEZ NAZIVA", new StaniceAgregat().ToString());
        }
    }
}
