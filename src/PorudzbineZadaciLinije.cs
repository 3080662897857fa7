/*
 * Order task line of order pID, with an optional station stnID.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PorudzbineZadaciLinije
    {
        public int pzlID { get; set; }
        public int pID { get; set; }
        public short? stnID { get; set; }
    }
}
