namespace SolviTec
{
    public class StatusiEnum
    {
        /// <summary>
        /// Stocktake status (Popisi.stID); from sinhronizovan on, the stocktake is in the ERP.
        /// </summary>
        public enum ESTATPOP : sbyte { kreiran = 1, sinhronizovan = 4 }
        /// <summary>
        /// Where a counted address stands against the article's shelf addresses.
        /// </summary>
        public enum ESTATADR : byte { primarna = 1, alternativna = 2, nepoznata = 3 }
        /// <summary>
        /// Task status of an order.
        /// </summary>
        public enum ESTATZAD : byte { Nov = 0 }
    }
}
