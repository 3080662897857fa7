using System.Collections.Generic;

namespace SolviTec.SELVAROArtikli
{
    /// <summary>
    /// A product label (declaration) of an article, as printed on receipt.
    /// </summary>
    public class DeklaracijaData
    {
        public int artID { get; set; }
        public string artikal { get; set; }
        public string artikalno { get; set; }
        public string barkodstr { get; set; }
        public string brojPolice { get; set; }
        public string brojPolice2 { get; set; }
        public int ordinal { get; set; }
        public string primena { get; set; }
        public string proizvodjac { get; set; }
        public string zemlja { get; set; }
        public short? kodJID { get; set; }
        public short? tipID { get; set; }
        public bool odstampana { get; set; }
        public int bkID { get; set; }
        public int praID { get; set; }
        public short brojKopija { get; set; }

        /// <summary>
        /// Two labels are the same when they are of the same article.
        /// </summary>
        public class KomparatorByArtID : IEqualityComparer<DeklaracijaData>
        {
            public bool Equals(DeklaracijaData x, DeklaracijaData y)
            {
                return x.artID == y.artID;
            }

            public int GetHashCode(DeklaracijaData obj)
            {
                return obj.artID;
            }
        }
    }
}
