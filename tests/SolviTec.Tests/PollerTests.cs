/*
 * Each test subscribes to gotChanges and pushes every reported PopisChangeArgs into a
 * BlockingCollection, so the test thread can wait for changes made on the poller's side. Take
 * waits with a timeout, and Next also discards repeats that arrive soon after, so each assertion
 * sees only the change the test just made. The tests insert or delete rows through TestDb or a
 * fresh model, never through the poller. They then check which kind was flagged and which IDs came
 * with it, that unprocessed changes come back, and that nothing comes after Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using SolviTec.DataFactories;
using SolviTec.Popis;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// Stocktake change polling through PopisChangePoller.
    /// </summary>
    public class PollerTests
    {
        /// <summary>
        /// Blocks for up to ten seconds, so a poller that never reports fails the test with "no
        /// change reported" instead of hanging it.
        /// </summary>
        private static PopisChangeArgs Take(BlockingCollection<PopisChangeArgs> seen)
        {
            PopisChangeArgs args;
            Assert.True(seen.TryTake(out args, TimeSpan.FromSeconds(10)), "no change reported");
            return args;
        }

        /// <summary>
        /// Returns the first report and then empties the collection after a half-second pause, so
        /// the next change's assertions start from an empty queue.
        /// </summary>
        private static PopisChangeArgs Next(BlockingCollection<PopisChangeArgs> seen)
        {
            var args = Take(seen);
            // A change made while a round ran is reported by the next round too; that repeat is
            // dropped before the test makes its next change.
            Thread.Sleep(500);
            PopisChangeArgs repeat;
            // TryTake without a timeout returns false at once when the collection is empty, so
            // this loop drains without blocking.
            while (seen.TryTake(out repeat)) { }
            return args;
        }

        [Fact]
        public void PollerReportsEachChangedKindWithItsIds()
        {
            var seen = new BlockingCollection<PopisChangeArgs>();
            // All four flags are set here, and the test expects reports of all four kinds: popisi,
            // stanice, popisistanice and popisilinije.
            using (var poller = new PopisChangePoller(true, true, true, true, 100))
            {
                poller.gotChanges += (s, e) => seen.Add(e);
                poller.startPolling();

                var pop = new Popisi { naziv = "P", lokacija = "L", stID = 1, tzapoceto = DateTime.Now };
                TestDb.Add(pop);
                var args = Next(seen);
                // Each step makes one change, so changeFlags must equal that single kind exactly
                // and not a combination.
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisi, args.changeFlags);
                Assert.Equal(new[] { pop.popID }, args.popIDs);

                var stn = TestDb.NewStation();
                args = Next(seen);
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.stanice, args.changeFlags);
                Assert.Equal(new[] { (int)stn.stnID }, args.stnIDs);

                TestDb.Add(new PopisiStanice { popID = pop.popID, stnID = stn.stnID, dodeljen = DateTime.Now });
                args = Next(seen);
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisistanice, args.changeFlags);
                // Only the stnID of each popstIDs entry is compared.
                Assert.Equal(new short?[] { stn.stnID }, args.popstIDs.Select(i => i.stnID));

                var line = new PopisiLinijeZadaci { popID = pop.popID, artID = 101, adrpolice = "A-01-01" };
                TestDb.Add(line);
                args = Next(seen);
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisilinije, args.changeFlags);
                Assert.Equal(new[] { line.popaID }, args.popaIDs);
                // Keeps the count reported after the insert, so the delete check is relative to it
                // and does not depend on how many lines already exist.
                int lines = args.PLlinecount.Value;

                using (var m = ModelFactory.getSELVAROModel())
                {
                    m.PopisiLinijeZadaci.Remove(m.PopisiLinijeZadaci.Find(line.popaID));
                    m.SaveChanges();
                }
                args = Next(seen);
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisilinije, args.changeFlags);
                // After a delete, popaIDs is null and only the count moves. For example, 12 lines
                // after the insert must become 11.
                Assert.Null(args.popaIDs);
                Assert.Equal(lines - 1, args.PLlinecount);
            }
        }

        [Fact]
        public void UnprocessedChangesAreReportedAgainUntilDisposed()
        {
            var seen = new BlockingCollection<PopisChangeArgs>();
            // Only the first flag is set, and the test only inserts Popisi rows.
            var poller = new PopisChangePoller(true, false, false, false, 100);
            int rounds = 0;
            // The first round marks its change unprocessed (rounds 0 gives false) and later rounds
            // mark theirs processed, so the same popID is expected in two reports in a row.
            poller.gotChanges += (s, e) => { e.ChangesProcessed = rounds++ > 0; seen.Add(e); };
            poller.startPolling();

            var pop = new Popisi { naziv = "P", lokacija = "L", stID = 1, tzapoceto = DateTime.Now };
            TestDb.Add(pop);
            Assert.Equal(new[] { pop.popID }, Take(seen).popIDs);
            Assert.Equal(new[] { pop.popID }, Take(seen).popIDs);

            // After Dispose, a new insert must produce no report within 500 ms.
            poller.Dispose();
            TestDb.Add(new Popisi { naziv = "P", lokacija = "L", stID = 1, tzapoceto = DateTime.Now });
            PopisChangeArgs late;
            Assert.False(seen.TryTake(out late, 500));
        }

        [Fact]
        public void ChangesMadeWhileSubscribersWorkAreReportedInTheNextRound()
        {
            var seen = new BlockingCollection<PopisChangeArgs>();
            Popisi during = null;
            using (var poller = new PopisChangePoller(true, false, false, false, 100))
            {
                // On its first call the handler inserts one more Popisi while that round is still
                // running. The test expects that row to show up in a later round.
                poller.gotChanges += (s, e) =>
                {
                    seen.Add(e);
                    if (during == null) TestDb.Add(during = new Popisi { naziv = "P", lokacija = "L", stID = 1, tzapoceto = DateTime.Now });
                };
                poller.startPolling();

                var pop = new Popisi { naziv = "P", lokacija = "L", stID = 1, tzapoceto = DateTime.Now };
                TestDb.Add(pop);
                Assert.Contains(pop.popID, Take(seen).popIDs);
                // Keeps taking reports until one contains the row inserted during the handler.
                // Each Take still has its ten-second limit, so the loop cannot spin forever.
                while (!Take(seen).popIDs.Contains(during.popID)) { }
            }
        }
    }
}
