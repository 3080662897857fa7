/*
 * Data holder for one line row, shaped like vNAV_PorudzbineLinije but with praID and prID keys and
 * quantities to receive and received.
 */
using System;

namespace SolviTec
{
    public class vNAV_PrijemiLinije
    {
        public Int32 praID { get; set; }
        /// <summary>
        /// Has the same name as prID in vNAV_PrijemHederi.
        /// </summary>
        public Int32 prID { get; set; }
        public String oNo_ { get; set; }
        public Int32 Line_No_ { get; set; }
        public String No_ { get; set; }
        public String sifraJM { get; set; }
        public Decimal Qty__to_Receive { get; set; }
        public Decimal Received_Qty { get; set; }
        public DateTime Time_Started { get; set; }
        public DateTime? Time_Complete { get; set; }
        public Byte StatusID { get; set; }
        public String status { get; set; }
    }
}
