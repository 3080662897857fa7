/*
 * Barcode row that links barcode text to article artID and unit key jmID, keyed by barkodID.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class BarKodovi
    {
        public int barkodID { get; set; }
        public int artID { get; set; }
        public string barkod { get; set; }
        public short jmID { get; set; }
    }
}
