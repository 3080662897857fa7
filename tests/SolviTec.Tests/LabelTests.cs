/*
 * Exercises the receipt-label cache of AktivneDeklaracijePrijema against seeded receipts. It
 * covers which articles loadDeklaracijeCache collects, when getDeklaracijaByArtID answers from the
 * cache and when from the database, the list of labels on open receipts, and how registered labels
 * are classified by time and print state.
 */
using System;
using System.Data;
using System.Linq;
using SolviTec.DataFactories;
using SolviTec.SELVAROArtikli;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// Receipt labels (seeded: receipts 1 and 2 are open, with articles 101, 102 and 103; receipt
    /// 3 is closed, with article 104).
    /// </summary>
    public class LabelTests
    {
        [Fact]
        public void CacheHoldsTheLabelsOfTheReceiptsArticles()
        {
            using (var dekl = new AktivneDeklaracijePrijema())
            {
                // Receipt 1 has articles 101 and 102, so after loading, which first clears the
                // cache, it is keyed by exactly these two article IDs.
                dekl.loadDeklaracijeCache(new[] { 1 });
                Assert.Equal(new[] { 101, 102 }, dekl.DeklaracijeCache.Keys.OrderBy(i => i));
                // With null kodJID and tipID, the cached label itself is returned.
                var label = dekl.getDeklaracijaByArtID(101, null, null);
                Assert.Same(dekl.DeklaracijeCache[101], label);
                Assert.Equal(new[] { "A-101", "Šrafciger krstasti", "A-01-01", "B-01-01", "Za ručni rad", "Alati d.o.o.", "Srbija" },
                    new[] { label.artikalno, label.artikal, label.brojPolice, label.brojPolice2, label.primena, label.proizvodjac, label.zemlja });
            }
        }

        [Fact]
        public void MissingOrChangedLabelsComeFromTheDatabase()
        {
            using (var dekl = new AktivneDeklaracijePrijema())
            {
                dekl.loadDeklaracijeCache(new[] { 1 });
                var cached = dekl.DeklaracijeCache[101];

                // The same article asked for with kodJID 7 and tipID 2 gives a new label carrying
                // those values, and asking again returns that same instance.
                var other = dekl.getDeklaracijaByArtID(101, 7, 2);
                Assert.NotSame(cached, other);
                Assert.Equal(new short?[] { 7, 2 }, new[] { other.kodJID, other.tipID });
                Assert.Same(other, dekl.getDeklaracijaByArtID(101, 7, 2));

                // Article 103 is not on receipt 1, so its label comes from the database and is
                // then added to the cache; an unknown article gives null.
                Assert.Equal("A-103", dekl.getDeklaracijaByArtID(103, null, null).artikalno);
                Assert.True(dekl.DeklaracijeCache.ContainsKey(103));
                Assert.Null(dekl.getDeklaracijaByArtID(999, null, null));
            }
        }

        [Fact]
        public void AllLabelsAreThoseOfArticlesOnOpenReceipts()
        {
            using (var dekl = new AktivneDeklaracijePrijema())
            {
                // Only articles on open receipts appear, so 104 from closed receipt 3 is left out;
                // ordinal numbers the labels from 0 in list order.
                var all = dekl.getSveDeklaracijePoArtiklima();
                Assert.Equal(new[] { 101, 102, 103 }, all.Select(i => i.artID));
                Assert.Equal(new[] { 0, 1, 2 }, all.Select(i => i.ordinal));
                Assert.Equal("8600000001011", all[0].barkodstr);
            }
        }

        [Fact]
        public void RegisteredLabelsAreClassifiedByTimeAndPrintState()
        {
            using (var dekl = new AktivneDeklaracijePrijema())
            {
                // As the assertions below show, the printed label with barcode key 1004 turns up
                // as article 103, the unprinted one as 102, and the backdated one as 104.
                dekl.registrujDeklaraciju(new DeklaracijaData { bkID = 1004, praID = 21, brojKopija = 2, odstampana = true });
                dekl.registrujDeklaraciju(new DeklaracijaData { praID = 12, brojKopija = 1, odstampana = false });
                RegisterOld(31);

                // danas with odstampano holds only today's printed labels, so the unprinted 102 is
                // excluded, and the unprinted list excludes 104, which was registered a week ago.
                var printed = dekl.getDeklaracijaByKlasifikator(AktivneDeklaracije.klasifPoVrem.danas, AktivneDeklaracije.klasifPoStanjuStp.odstampano);
                Assert.Contains(printed, i => i.artID == 103 && i.barkodstr == "8600000001035");
                Assert.DoesNotContain(printed, i => i.artID == 102);
                var pending = dekl.getDeklaracijaByKlasifikator(AktivneDeklaracije.klasifPoVrem.danas, AktivneDeklaracije.klasifPoStanjuStp.neodstampano);
                Assert.Contains(pending, i => i.artID == 102 && i.barkodstr == null);
                Assert.DoesNotContain(pending, i => i.artID == 104);
                // sve with sve reaches the week-old label and lists each article once, since the
                // distinct count equals the total.
                var ever = dekl.getDeklaracijaByKlasifikator(AktivneDeklaracije.klasifPoVrem.sve, AktivneDeklaracije.klasifPoStanjuStp.sve);
                Assert.Equal(ever.Select(i => i.artID).Distinct().Count(), ever.Count);
                Assert.Contains(ever, i => i.artID == 104);
            }
        }

        [Fact]
        public void CurrentLabelsComeFromTheCacheByPrintState()
        {
            using (var dekl = new AktivneDeklaracijePrijema())
            {
                // trenutno reads the cache, and before any load it gives null rather than an empty
                // list.
                Assert.Null(dekl.getDeklaracijaByKlasifikator(AktivneDeklaracije.klasifPoVrem.trenutno, AktivneDeklaracije.klasifPoStanjuStp.sve));
                dekl.loadDeklaracijeCache(new[] { 1, 2 });
                // Marking 103 printed in the cached object puts it in the odstampano list on the
                // next query, leaving 101 and 102 unprinted.
                dekl.DeklaracijeCache[103].odstampana = true;

                var printed = dekl.getDeklaracijaByKlasifikator(AktivneDeklaracije.klasifPoVrem.trenutno, AktivneDeklaracije.klasifPoStanjuStp.odstampano);
                Assert.Equal(new[] { 103 }, printed.Select(i => i.artID));
                var pending = dekl.getDeklaracijaByKlasifikator(AktivneDeklaracije.klasifPoVrem.trenutno, AktivneDeklaracije.klasifPoStanjuStp.neodstampano);
                Assert.Equal(new[] { 101, 102 }, pending.Select(i => i.artID).OrderBy(i => i));
            }
        }

        /// <summary>
        /// A label registered a week ago, through the same procedure.
        /// </summary>
        private static void RegisterOld(int praID)
        {
            // Calls the registration procedure directly so the timestamp can be set seven days
            // before today; dkID is added as an output parameter whose value is not read.
            using (var conn = new MSWSQLConnectionFactory().createConnection())
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "SELVARO_P_RegistrujDeklaracijuPrijema";
                cmd.Parameters.AddWithValue("praID", praID);
                cmd.Parameters.AddWithValue("kopija", (short)1);
                cmd.Parameters.AddWithValue("timestamp", DateTime.Today.AddDays(-7));
                cmd.Parameters.AddWithValue("printed", false);
                cmd.Parameters.Add("dkID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
