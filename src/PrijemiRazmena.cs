/*
 * Receipt article row that links receipt prID to article artID.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PrijemiRazmena
    {
        public int praID { get; set; }
        public int prID { get; set; }
        public int artID { get; set; }
    }
}
