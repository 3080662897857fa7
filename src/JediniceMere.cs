/*
 * Unit of measure, with key jmID and its code string sifraJM.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class JediniceMere
    {
        public short jmID { get; set; }
        public string sifraJM { get; set; }
    }
}
