/*
 * Stocktake task line of stocktake popID for article artID at a shelf address. Quantity, start
 * time, station and zstID are nullable, and the line links to its article and station through
 * navigation properties.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class PopisiLinijeZadaci
    {
        public int popaID { get; set; }
        public int popID { get; set; }
        public int artID { get; set; }
        public string adrpolice { get; set; }
        public decimal? kolicina { get; set; }
        public DateTime? tzapoceto { get; set; }
        public short? stnID { get; set; }
        public byte? zstID { get; set; }
        public byte[] version { get; set; }

        public virtual Artikli Artikli { get; set; }
        public virtual Stanice Stanice { get; set; }
    }
}
