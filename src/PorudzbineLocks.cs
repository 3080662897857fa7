/*
 * Lock row that ties order pID to the user uID and station stnID holding it.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PorudzbineLocks
    {
        public int plckID { get; set; }
        public int pID { get; set; }
        public short uID { get; set; }
        public short stnID { get; set; }
    }
}
