/*
 * Exercises user and workstation administration against the test database. Rows are seeded through
 * TestDb, and results are checked either by reloading the data object or through a new
 * ModelFactory context. User tests cover adding, ordinal login order, lookup, privileges and the
 * rules for deletion. Station tests cover listing, renaming, activation, deactivation, removal and
 * merging, and which dependent rows each of these deletes, moves, keeps or detaches.
 */
using System;
using System.Linq;
using SolviTec.AAA;
using SolviTec.DataFactories;
using SolviTec.StaniceData;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// User administration (KorisniciData) and workstation administration (StaniceData).
    /// </summary>
    public class AdministrationTests
    {
        [Fact]
        public void UsersAreAddedListedFoundAndDeleted()
        {
            using (var data = new KorisniciData())
            {
                var novi = new Korisnici { login = TestDb.Unique("a"), phash = CryptoUtils.Hash("lozinka123"), ime = "Novi", privID = 1 };
                // The lookups by novi.uID below rely on SaveData leaving the database-assigned key
                // on this object; the extra TestDb user makes the ordering check compare more than
                // one login.
                data.DodajKorisnika(novi);
                data.SaveData();
                TestDb.NewUser("x");

                data.LoadKorisnici();
                // Lista must already be in ordinal login order, since it is compared with its own
                // ordinal sort; for example "B" must come before "a", because 'B' is 66 and 'a' is
                // 97.
                Assert.Equal(data.Lista.Select(i => i.login).OrderBy(i => i, StringComparer.Ordinal), data.Lista.Select(i => i.login));
                Assert.Contains(data.Lista, i => i.login == novi.login);
                Assert.Equal("Novi", data.GetKorisnikByUID(novi.uID).ime);
                Assert.Null(data.GetKorisnikByUID(-1));
                // Exactly three privileges are seeded, named in this order by ascending privID.
                Assert.Equal(new[] { "Magacioner", "Poslovođa", "Administrator" }, data.LoadDostupnePrivilegije().OrderBy(i => i.privID).Select(i => i.naziv));

                data.ObrisiKorisnika(novi);
                Assert.Null(data.GetKorisnikByUID(novi.uID));
            }
        }

        [Fact]
        public void DeletingAUserTakesItsLocksAndIsRefusedOnceAccessIsLogged()
        {
            // One user holds only an order lock and a receipt lock at the station, while the other
            // has only an access-log entry.
            var stn = TestDb.NewStation();
            var locked = TestDb.NewUser("x");
            TestDb.Add(new PorudzbineLocks { pID = 1, uID = locked.uID, stnID = stn.stnID });
            TestDb.Add(new PrijemiLocks { prID = 1, uID = locked.uID, stnID = stn.stnID });
            var logged = TestDb.NewUser("x");
            TestDb.Add(new DnevnikPristupaSistemu { uID = logged.uID, tzapoceto = DateTime.Now });

            using (var data = new KorisniciData())
            {
                // Deletion is refused with this exact message for a user with logged access, and
                // that user stays in the database; the user with only locks is deleted together
                // with its locks.
                var ex = Assert.Throws<Exception>(() => data.ObrisiKorisnika(logged));
                Assert.Equal("Nije dozvoljeno ukloniti korisnika " + logged.login + ", zbog toga što su za njega već zabeležene aktivnosti.", ex.Message);
                data.ObrisiKorisnika(locked);
            }
            // A new context reads what the database holds, not the objects KorisniciData changed.
            using (var m = ModelFactory.getSELVAROModel())
            {
                Assert.NotNull(m.Korisnici.Find(logged.uID));
                Assert.Null(m.Korisnici.Find(locked.uID));
                Assert.False(m.PorudzbineLocks.Any(i => i.uID == locked.uID) || m.PrijemiLocks.Any(i => i.uID == locked.uID));
            }
        }

        [Fact]
        public void StationsAreListedRenamedAndActivated()
        {
            // The station starts inactive, so ActivateStation has a change to make.
            var stn = TestDb.NewStation(aktivna: false);
            var data = new StaniceData.StaniceData();
            data.LoadStanice();
            var model = data.lista.Single(i => i.stnID == stn.stnID);
            Assert.Equal(stn.IDSTN, model.IDSTN);

            // ChangeStationsName takes the key, the current name and the new name. For a missing
            // key it throws a plain Exception whose message holds that key and the given name,
            // here -5 and "Nema".
            data.ChangeStationsName(stn.stnID, stn.nazivStanice, "Otprema 3");
            data.ActivateStation(model);
            var ex = Assert.Throws<Exception>(() => data.ChangeStationsName(-5, "Nema", "X"));
            Assert.Equal("Stanica -5:\"Nema\" nije pronađena u bazi podataka.", ex.Message);

            // Reloading shows that both changes were saved to the database, not only set on the
            // listed model.
            data.LoadStanice();
            model = data.lista.Single(i => i.stnID == stn.stnID);
            Assert.Equal("Otprema 3", model.nazivStanice);
            Assert.True(model.aktivna);
        }

        [Fact]
        public void DeactivatingAStationDropsItsLocksAndAssignmentsButKeepsItsLog()
        {
            var stn = TestDb.NewStation();
            var user = TestDb.NewUser("x");
            var popis = new Popisi { naziv = "P", lokacija = "L", stID = 1, tzapoceto = DateTime.Now };
            TestDb.Add(popis);
            TestDb.Add(new PorudzbineLocks { pID = 1, uID = user.uID, stnID = stn.stnID });
            TestDb.Add(new PrijemiLocks { prID = 1, uID = user.uID, stnID = stn.stnID });
            TestDb.Add(new PrijemiStanice { prID = 1, stnID = stn.stnID });
            TestDb.Add(new PopisiStanice { popID = popis.popID, stnID = stn.stnID, dodeljen = DateTime.Now });
            TestDb.Add(new DnevnikAktivacijeStanica { stnID = stn.stnID, tzapoceto = DateTime.Now });
            var data = new StaniceData.StaniceData();
            // With these dependent rows present, CheckStationHasRecords reports true.
            Assert.True(data.CheckStationHasRecords((StanicaModel)stn));

            // Deactivation clears aktivna and deletes the station's order and receipt locks and
            // its receipt and stocktake assignments (summed here to zero), while its single
            // activation-log row remains.
            data.DeactivateStation((StanicaModel)stn);
            using (var m = ModelFactory.getSELVAROModel())
            {
                Assert.False(m.Stanice.Find(stn.stnID).aktivna);
                Assert.Equal(0, m.PorudzbineLocks.Count(i => i.stnID == stn.stnID) + m.PrijemiLocks.Count(i => i.stnID == stn.stnID)
                    + m.PrijemiStanice.Count(i => i.stnID == stn.stnID) + m.PopisiStanice.Count(i => i.stnID == stn.stnID));
                Assert.Equal(1, m.DnevnikAktivacijeStanica.Count(i => i.stnID == stn.stnID));
            }
        }

        [Fact]
        public void RemovingAStationKeepsItsTaskLinesWithoutIt()
        {
            var stn = TestDb.NewStation();
            var data = new StaniceData.StaniceData();
            // A station with no dependent rows reports no records.
            Assert.False(data.CheckStationHasRecords((StanicaModel)stn));
            var line = new PorudzbineZadaciLinije { pID = 1, stnID = stn.stnID };
            var receiptLine = new PrijemiZadaciLinije { prID = 1, stnID = stn.stnID };
            // TestDb.Add fills in the generated keys pzlID and przaID, which are used below to
            // find the lines again.
            TestDb.Add(line);
            TestDb.Add(receiptLine);
            TestDb.Add(new PrijemiStanice { prID = 2, stnID = stn.stnID });
            Assert.True(data.CheckStationHasRecords((StanicaModel)stn));

            // RemoveStation deletes the station and its receipt assignments, but keeps both task
            // lines with their stnID set to null.
            data.RemoveStation((StanicaModel)stn);
            using (var m = ModelFactory.getSELVAROModel())
            {
                Assert.Null(m.Stanice.Find(stn.stnID));
                Assert.Null(m.PorudzbineZadaciLinije.Find(line.pzlID).stnID);
                Assert.Null(m.PrijemiZadaciLinije.Find(receiptLine.przaID).stnID);
                Assert.False(m.PrijemiStanice.Any(i => i.stnID == stn.stnID));
            }
        }

        [Fact]
        public void MergingMovesEverythingToTheTargetWhichTakesTheSourceIdentity()
        {
            var from = TestDb.NewStation();
            var to = TestDb.NewStation();
            var user = TestDb.NewUser("x");
            var popis = new Popisi { naziv = "P", lokacija = "L", stID = 1, tzapoceto = DateTime.Now };
            TestDb.Add(popis);
            // The source holds one row of each kind the merge must move: an order lock, a
            // stocktake assignment, a stocktake task line and an activation-log row.
            TestDb.Add(new PorudzbineLocks { pID = 2, uID = user.uID, stnID = from.stnID });
            TestDb.Add(new PopisiStanice { popID = popis.popID, stnID = from.stnID, dodeljen = DateTime.Now });
            TestDb.Add(new PopisiLinijeZadaci { popID = popis.popID, artID = 101, stnID = from.stnID });
            TestDb.Add(new DnevnikAktivacijeStanica { stnID = from.stnID, tzapoceto = DateTime.Now });
            var data = new StaniceData.StaniceData();

            // After merging, the source row is gone and the target keeps its own stnID but takes
            // the source's IDSTN and computerName; each of the four rows now points at the target.
            data.MergeStations((StanicaModel)from, (StanicaModel)to);
            using (var m = ModelFactory.getSELVAROModel())
            {
                Assert.Null(m.Stanice.Find(from.stnID));
                var target = m.Stanice.Find(to.stnID);
                Assert.Equal(new object[] { from.IDSTN, from.computerName }, new object[] { target.IDSTN, target.computerName });
                Assert.Equal(1, m.PorudzbineLocks.Count(i => i.stnID == to.stnID));
                Assert.Equal(1, m.PopisiStanice.Count(i => i.stnID == to.stnID));
                Assert.Equal(1, m.PopisiLinijeZadaci.Count(i => i.stnID == to.stnID));
                Assert.Equal(1, m.DnevnikAktivacijeStanica.Count(i => i.stnID == to.stnID));
            }
        }

        [Fact]
        public void MergingIntoAMissingStationChangesNothing()
        {
            var from = TestDb.NewStation();
            var user = TestDb.NewUser("x");
            TestDb.Add(new PorudzbineLocks { pID = 2, uID = user.uID, stnID = from.stnID });
            var data = new StaniceData.StaniceData();

            // No station has key -1, so MergeStations throws InvalidOperationException and the
            // source station and its lock are left as they were.
            Assert.Throws<InvalidOperationException>(() => data.MergeStations((StanicaModel)from, new StanicaModel { stnID = -1 }));
            using (var m = ModelFactory.getSELVAROModel())
            {
                Assert.NotNull(m.Stanice.Find(from.stnID));
                Assert.Equal(1, m.PorudzbineLocks.Count(i => i.stnID == from.stnID));
            }
        }
    }
}
