/*
 * Order article row that links order pID to article artID.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PorudzbineRazmena
    {
        public int paID { get; set; }
        public int pID { get; set; }
        public int artID { get; set; }
    }
}
