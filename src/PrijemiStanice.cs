/*
 * Assignment of station stnID to receipt prID, keyed by prstnID.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PrijemiStanice
    {
        public int prstnID { get; set; }
        public int prID { get; set; }
        public short stnID { get; set; }
    }
}
