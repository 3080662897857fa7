using System.Linq;
using SolviTec.DataFactories;

namespace SolviTec.SELVAROArtikli
{
    public partial class AktivneDeklaracijePrijema
    {
        /// <summary>
        /// Fills the cache with the labels of the articles of the given receipts (prID).
        /// </summary>
        public override void loadDeklaracijeCache(int[] IDs)
        {
            int[] artIDs;
            using (SELVAROEntities mmod = ModelFactory.getSELVAROModel())
            {
                artIDs = mmod.PrijemiRazmena.Where(i => IDs.Contains(i.prID)).Select(i => i.artID).Distinct().ToArray();
            }
            aer.WaitOne();
            try { deklaracije.Clear(); }
            finally { aer.Set(); }
            foreach (int artID in artIDs)
            {
                getDeklaracijaByArtIDFromDB(artID, null, null);
            }
        }
    }
}
