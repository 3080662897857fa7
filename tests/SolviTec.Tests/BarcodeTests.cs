/*
 * Checks the barcode caches for receipts and orders. It covers which barcodes loadBarcodeCache
 * collects for the given document keys, which lookups answer only from that cache and which fall
 * back to the database, and what clearing and disposal leave behind.
 */
using System.Linq;
using SolviTec.CrossReference;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// Barcode cross-reference of receipts and orders (seeded: receipt 1 holds articles 101 and
    /// 102, order 2 holds article 101).
    /// </summary>
    public class BarcodeTests
    {
        [Fact]
        public void ReceiptCacheAnswersBarcodesOfItsArticles()
        {
            using (var acr = new PrijemiACR())
            {
                acr.loadBarcodeCache(new[] { 1 });
                // Receipt 1's two articles give three barcodes: two of article 101 and one of
                // article 102.
                Assert.Equal(new[] { "8600000001011", "8600000001012", "8600000001028" }, acr.BarkodCache.Keys.OrderBy(i => i));
                Assert.Equal(102, acr.getArtikalID("8600000001028"));
                // getArtikalID answers only from the cache: barcode 8600000001035 exists in the
                // database as article 103 but is not cached, so the result is null.
                Assert.Null(acr.getArtikalID("8600000001035"));
                Assert.Null(acr.getArtikalID(" "));

                // getBarcodeRef returns the cached instance itself.
                var cached = acr.getBarcodeRef("8600000001012");
                Assert.Same(acr.BarkodCache["8600000001012"], cached);
                Assert.True(cached.gotBarkod);

                acr.clearBarcodeCache();
                Assert.Empty(acr.BarkodCache);
                // Dispose sets BarkodCache to null, and the using block then disposes the object a
                // second time.
                acr.Dispose();
                Assert.Null(acr.BarkodCache);
            }
        }

        [Fact]
        public void OrderCacheAnswersBarcodesOfItsArticles()
        {
            using (var acr = new PorudzbineACR())
            {
                acr.loadBarcodeCache(new[] { 2 });
                Assert.Equal(new[] { "8600000001011", "8600000001012" }, acr.BarkodCache.Keys.OrderBy(i => i));
                Assert.Equal(101, acr.getArtikalID("8600000001011"));
            }
        }

        [Fact]
        public void BarcodesMissingFromTheCacheComeFromTheDatabase()
        {
            using (var acr = new PrijemiACR())
            {
                // An uncached barcode is looked up in the database, and is still found that way
                // after a cache load that leaves it out.
                var fromDb = acr.getBarcodeRef("8600000001035");
                Assert.Equal(new object[] { true, 103, 1004, (short)2 }, new object[] { fromDb.gotBarkod, fromDb.artID, fromDb.barkodID, fromDb.jmID });
                acr.loadBarcodeCache(new[] { 1 });
                Assert.Equal(103, acr.getBarcodeRef("8600000001035").artID);

                // An unknown or empty barcode gives a result with gotBarkod false rather than
                // null, and the result keeps the requested text.
                var unknown = acr.getBarcodeRef("123");
                Assert.False(unknown.gotBarkod);
                Assert.Equal("123", unknown.barkod);
                Assert.False(acr.getBarcodeRef("").gotBarkod);
            }
        }

        [Fact]
        public void BarcodesOfAnArticleAreFound()
        {
            using (var acr = new PorudzbineACR())
            {
                var found = acr.findBarcodeForArtID(101);
                Assert.Equal(new[] { "8600000001011", "8600000001012" }, found.Select(i => i.barkod));
                Assert.All(found, i => Assert.Equal((short)1, i.jmID));
                // An article without barcodes gives null, not an empty list.
                Assert.Null(acr.findBarcodeForArtID(999));
            }
        }
    }
}
