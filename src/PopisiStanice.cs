/*
 * Assignment of station stnID to stocktake popID, with the assignment time and the nepAdrese flag.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PopisiStanice
    {
        public int popID { get; set; }
        public int pstID { get; set; }
        public short stnID { get; set; }
        public DateTime dodeljen { get; set; }
        public bool nepAdrese { get; set; }
    }
}
