/*
 * Data holder for one line row: ids, number fields, unit code, quantities to ship and shipped,
 * start time, optional completion time, and status id and text.
 */
using System;

namespace SolviTec
{
    public class vNAV_PorudzbineLinije
    {
        public Int32 paID { get; set; }
        public Int32 pID { get; set; }
        public String oNo_ { get; set; }
        public Int32 Line_No_ { get; set; }
        public String No_ { get; set; }
        public String sifraJM { get; set; }
        public Decimal Qty__to_Ship { get; set; }
        public Decimal Shipped_Qty { get; set; }
        public DateTime Time_Started { get; set; }
        public DateTime? Time_Complete { get; set; }
        public Byte StatusID { get; set; }
        public String status { get; set; }
    }
}
