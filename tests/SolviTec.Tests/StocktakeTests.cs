/*
 * The tests exercise AktivniPopisi against the database. NewStocktake adds a stocktake through the
 * class and finds it again in ListaPopisa by a unique name. NewLine inserts lines directly through
 * TestDb, so AktivniPopisi only sees them after a reload or a sync. Tests that read lines or
 * stations set trenutniPopis first, because getLinijePopisa and getStanice work on it. The sync
 * methods take lists of changed IDs and update the collections already loaded.
 */
using System;
using System.Linq;
using SolviTec.DataFactories;
using SolviTec.Popis;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// Stocktakes through AktivniPopisi.
    /// </summary>
    public class StocktakeTests
    {
        /// <summary>
        /// A unique name lets Single pick out this stocktake even when others with the same
        /// location exist.
        /// </summary>
        private static PopisiAgregat NewStocktake(AktivniPopisi popisi)
        {
            string naziv = TestDb.Unique("Popis ");
            popisi.dodajNoviPopis(naziv, "Magacin 1");
            return popisi.ListaPopisa.Single(i => i.popis.naziv == naziv);
        }

        /// <summary>
        /// The line goes straight into the database, bypassing AktivniPopisi.
        /// </summary>
        private static PopisiLinijeZadaci NewLine(int popID, int artID, string adresa, decimal? kolicina, short? stnID = null, byte? zstID = null)
        {
            var line = new PopisiLinijeZadaci { popID = popID, artID = artID, adrpolice = adresa, kolicina = kolicina, stnID = stnID, zstID = zstID, tzapoceto = DateTime.Now };
            TestDb.Add(line);
            return line;
        }

        [Fact]
        public void StocktakeIsAddedAndListedWithItsLines()
        {
            using (var popisi = new AktivniPopisi())
            {
                var pop = NewStocktake(popisi);
                // A new stocktake starts in the kreiran status, with no lines and a null
                // maxZversion.
                Assert.Equal((short)StatusiEnum.ESTATPOP.kreiran, pop.popis.stID);
                Assert.Equal(0, pop.brojLinijaPopisa);
                Assert.Null(pop.maxZversion);

                NewLine(pop.popis.popID, 101, "A-01-01", 3, zstID: 1);
                NewLine(pop.popis.popID, 103, "B-02-01", null, zstID: 2);
                // The listed entry does not update itself, so pribaviListuPopisa reloads the list
                // to pick up the two lines.
                pop = popisi.pribaviListuPopisa().Single(i => i.popis.popID == pop.popis.popID);
                Assert.Equal(2, pop.brojLinijaPopisa);
                Assert.Equal(new byte?[] { 1, 2 }, new[] { pop.minZstatus, pop.maxZstatus });
                // The second line's version must sort after the first's.
                Assert.True(StructuralComparer(pop.minZversion, pop.maxZversion) < 0);
            }
        }

        private static int StructuralComparer(byte[] a, byte[] b)
        {
            // The array is compared element by element, and the first differing byte decides. For
            // example, {0, 5} sorts before {0, 6}.
            return ((System.Collections.IStructuralComparable)a).CompareTo(b, System.Collections.Generic.Comparer<byte>.Default);
        }

        [Fact]
        public void StocktakeNeedsNameAndLocation()
        {
            using (var popisi = new AktivniPopisi())
            {
                // dodajNoviPopis throws ArgumentException with exactly this message, and a blank
                // name counts as missing. izmeniPopis throws a plain Exception whose message only
                // contains the text.
                Assert.Equal("Obavezno je navesti naziv dokumenata.", Assert.Throws<ArgumentException>(() => popisi.dodajNoviPopis(" ", "L")).Message);
                Assert.Equal("Obavezno je uneti lokaciju.", Assert.Throws<ArgumentException>(() => popisi.dodajNoviPopis("N", null)).Message);
                var pop = NewStocktake(popisi);
                var ex = Assert.Throws<Exception>(() => popisi.izmeniPopis(pop.popis.popID, "", "L"));
                Assert.Contains("Obavezno je navesti naziv dokumenata.", ex.Message);
                Assert.Contains("ID dokumenata nije dostavljen.", Assert.Throws<Exception>(() => popisi.izmeniPopis(null, "N", "L")).Message);
            }
        }

        [Fact]
        public void StocktakeIsEditedAndDeleted()
        {
            using (var popisi = new AktivniPopisi())
            {
                var pop = NewStocktake(popisi);
                int popID = pop.popis.popID;
                NewLine(popID, 101, "A-01-01", 1);
                popisi.izmeniPopis(popID, "Novi naziv", "Magacin 2");
                pop = popisi.ListaPopisa.Single(i => i.popis.popID == popID);
                Assert.Equal(new[] { "Novi naziv", "Magacin 2" }, new[] { pop.popis.naziv, pop.popis.lokacija });

                // Deleting removes the list entry, the stocktake row and all of its lines.
                popisi.brisiPopis(popID);
                Assert.DoesNotContain(popisi.ListaPopisa, i => i.popis.popID == popID);
                using (var m = ModelFactory.getSELVAROModel())
                {
                    Assert.Null(m.Popisi.Find(popID));
                    Assert.False(m.PopisiLinijeZadaci.Any(i => i.popID == popID));
                }
            }
        }

        [Fact]
        public void ClosingHandsCountedLinesToTheErpAndLocksTheStocktake()
        {
            using (var popisi = new AktivniPopisi())
            {
                var pop = NewStocktake(popisi);
                int popID = pop.popis.popID;
                NewLine(popID, 101, "A-01-01", 4);
                NewLine(popID, 102, "A-01-02", null);

                // Closing sets stID to 4 and exports only counted lines. The line with a null
                // quantity must not appear, so exactly one row is read back.
                popisi.zakljuciPopis(pop);
                Assert.Equal((short)4, pop.popis.stID);
                // The export is read back with plain ADO.NET and a parameterised query.
                using (var conn = new MSWSQLConnectionFactory().createConnection())
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();
                    cmd.CommandText = "SELECT [artikal], [kolicina] FROM [dbo].[NAV_PopisDnevnik] WHERE [popID] = @popID";
                    cmd.Parameters.AddWithValue("popID", popID);
                    using (var r = cmd.ExecuteReader())
                    {
                        Assert.True(r.Read());
                        Assert.Equal("A-101", r.GetString(0));
                        Assert.Equal(4M, r.GetDecimal(1));
                        Assert.False(r.Read());
                    }
                }
                // Once closed and sent, the stocktake can be neither edited nor deleted.
                Assert.Contains("je već poslat u NAVision.", Assert.Throws<Exception>(() => popisi.izmeniPopis(popID, "N", "L")).Message);
                Assert.Contains("je već poslat u NAVision.", Assert.Throws<Exception>(() => popisi.brisiPopis(popID)).Message);
            }
        }

        [Fact]
        public void LinesShowTheirAddressStatus()
        {
            var stn = TestDb.NewStation();
            using (var popisi = new AktivniPopisi())
            {
                var pop = NewStocktake(popisi);
                NewLine(pop.popis.popID, 101, "A-01-01", 1, stn.stnID);
                NewLine(pop.popis.popID, 103, "B-02-01", 2);
                NewLine(pop.popis.popID, 104, "Z-99", null);
                // getLinijePopisa reads the lines of trenutniPopis, so that must be set first.
                popisi.trenutniPopis = pop;

                // Ordering by artikal keeps the expected arrays in line with articles 101, 103 and
                // 104. Only the line that has a stnID gets a station name.
                var linije = popisi.getLinijePopisa().OrderBy(i => i.artikal).ToList();
                Assert.Equal(new[] { "primarna", "alternativna", "nepoznata" }, linije.Select(i => i.adrStatusString));
                Assert.Equal(new[] { stn.nazivStanice, null, null }, linije.Select(i => i.stanica));
                Assert.Equal(new[] { "KOM", "KG", "KOM" }, linije.Select(i => i.sifraJM));
            }
        }

        [Fact]
        public void StationsAreAssignedAndAllowedUnknownAddresses()
        {
            var stn = TestDb.NewStation();
            using (var popisi = new AktivniPopisi())
            {
                popisi.trenutniPopis = NewStocktake(popisi);
                // getStanice lists the stations for trenutniPopis, each with its assignment flag.
                var sta = popisi.getStanice().Single(i => i.stnID == stn.stnID);
                Assert.False(sta.dodeljena);
                // Unknown addresses can only be allowed once the stocktake is assigned to the
                // station.
                Assert.Contains("Popis nije aktivan na datoj stanici.", Assert.Throws<Exception>(() => popisi.postaviNepoznateAdrese(true, sta)).Message);

                popisi.actDeactStanicu(true, sta);
                // Assigning the same station twice is refused.
                Assert.Contains("Traženoj stanici je popis već dodeljen.", Assert.Throws<Exception>(() => popisi.actDeactStanicu(true, sta)).Message);
                popisi.postaviNepoznateAdrese(true, sta);
                sta = popisi.trenutniPopis.stanice.Single(i => i.stnID == stn.stnID);
                Assert.Equal(new[] { true, true }, new[] { sta.dodeljena, sta.nepoznateAdrese });
                // After assignment the station shows one stocktake.
                Assert.Equal(1, sta.dokumenata);

                popisi.actDeactStanicu(false, sta);
                Assert.False(popisi.getStanice().Single(i => i.stnID == stn.stnID).dodeljena);
                // A second unassignment finds no assignment and throws.
                Assert.Contains("Tražena stanica ne postoji", Assert.Throws<Exception>(() => popisi.actDeactStanicu(false, sta)).Message);
            }
        }

        [Fact]
        public void SyncBringsInChangedStocktakesLinesAndStations()
        {
            var stn = TestDb.NewStation();
            using (var popisi = new AktivniPopisi())
            {
                var pop = NewStocktake(popisi);
                var line = NewLine(pop.popis.popID, 101, "A-01-01", 1, stn.stnID);
                popisi.trenutniPopis = pop;
                // Lines and stations are loaded first, so the syncs below update these collections
                // rather than building them.
                popisi.getLinijePopisa();
                popisi.getStanice();

                var added = new Popisi { naziv = "Drugi", lokacija = "L", stID = 1, tzapoceto = DateTime.Now };
                TestDb.Add(added);
                var newLine = NewLine(pop.popis.popID, 102, "X", 5, stn.stnID);
                // These changes are made through a separate model, so popisi sees them only
                // through the syncs.
                using (var m = ModelFactory.getSELVAROModel())
                {
                    m.PopisiLinijeZadaci.Find(line.popaID).kolicina = 9;
                    m.PopisiStanice.Add(new PopisiStanice { popID = pop.popis.popID, stnID = stn.stnID, dodeljen = DateTime.Now });
                    m.SaveChanges();
                }

                popisi.syncPopise(new[] { added.popID }, int.MaxValue);
                Assert.Contains(popisi.ListaPopisa, i => i.popis.popID == added.popID);
                // The line sync updates the quantity from 1 to 9 and adds the new line with 5. The
                // new line's address "X" shows as nepoznata.
                popisi.syncPopisLinije(new[] { line.popaID, newLine.popaID }, int.MaxValue);
                Assert.Equal(new decimal?[] { 9, 5 }, pop.linije.OrderBy(i => i.artID).Select(i => i.kolicina));
                Assert.Equal("nepoznata", pop.linije.Single(i => i.popaID == newLine.popaID).adrStatusString);
                // With null arguments, the assignment row inserted directly still shows up as
                // assigned.
                popisi.syncPopiseStanice(null, null);
                var sta = pop.stanice.Single(i => i.stnID == stn.stnID);
                Assert.True(sta.dodeljena);
                // The counts listed before the sync stay tracked by the model.
                popisi.actDeactStanicu(false, sta);
                Assert.False(pop.stanice.Single(i => i.stnID == stn.stnID).dodeljena);
            }
        }

        [Fact]
        public void SyncDropsSynchronisedStocktakesAndReloadsOnDeletion()
        {
            using (var popisi = new AktivniPopisi())
            {
                var pop = NewStocktake(popisi);
                var other = NewStocktake(popisi);
                using (var m = ModelFactory.getSELVAROModel())
                {
                    // One stocktake is given stID 4, the same value closing sets, and the other is
                    // deleted.
                    m.Popisi.Find(pop.popis.popID).stID = 4;
                    m.Popisi.Remove(m.Popisi.Find(other.popis.popID));
                    m.SaveChanges();
                }

                // Syncing the ID of the status-4 stocktake drops it from the list. The deleted one
                // stays, because only the other ID was passed.
                popisi.syncPopise(new[] { pop.popis.popID }, int.MaxValue);
                Assert.DoesNotContain(popisi.ListaPopisa, i => i.popis.popID == pop.popis.popID);
                Assert.Contains(popisi.ListaPopisa, i => i.popis.popID == other.popis.popID);
                // Repeating the sync does not bring the dropped stocktake back.
                popisi.syncPopise(new[] { pop.popis.popID }, int.MaxValue);
                Assert.DoesNotContain(popisi.ListaPopisa, i => i.popis.popID == pop.popis.popID);
                // A sync with null and 0 also removes the deleted stocktake, which the ID-only
                // sync left in place.
                popisi.syncPopise(null, 0);
                Assert.DoesNotContain(popisi.ListaPopisa, i => i.popis.popID == other.popis.popID);
                Assert.DoesNotContain(popisi.ListaPopisa, i => i.popis.popID == pop.popis.popID);
            }
        }
    }
}
