/*
 * Receipt task line of receipt prID, with an optional station stnID.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PrijemiZadaciLinije
    {
        public int przaID { get; set; }
        public int prID { get; set; }
        public short? stnID { get; set; }
    }
}
