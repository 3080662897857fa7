/*
 * Row of the stations-stocktakes view: a station, with a stocktake key and nepAdrese flag that are
 * both nullable.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class SELVARO_VW_Stanice_Popisi
    {
        public short stnID { get; set; }
        public string nazivStanice { get; set; }
        public int? popID { get; set; }
        public bool? nepAdrese { get; set; }
    }
}
