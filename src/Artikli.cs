/*
 * Article entity with key artID, text fields artikal and opis, two shelf-address strings, and unit
 * key jmID with its JediniceMere navigation property.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class Artikli
    {
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string adrpolice { get; set; }
        public string adrpolice2 { get; set; }
        public short jmID { get; set; }

        public virtual JediniceMere JediniceMere { get; set; }
    }
}
