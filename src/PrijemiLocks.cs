/*
 * Lock row that ties receipt prID to the user uID and station stnID holding it.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PrijemiLocks
    {
        public int prlckID { get; set; }
        public int prID { get; set; }
        public short uID { get; set; }
        public short stnID { get; set; }
    }
}
