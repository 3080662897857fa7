/*
 * Row of the receipt-labels view, holding the article with its description and barcode, both shelf
 * addresses, and the producer, supplier and country names. It also carries whether the label was
 * printed and its timestamp.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class SELVARO_VW_PrijemiDeklaracije
    {
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string barkod { get; set; }
        public string adrpolice { get; set; }
        public string adrpolice2 { get; set; }
        public string ProizvOpis { get; set; }
        public string nazivDobavljaca { get; set; }
        public string nazivDrzave { get; set; }
        public bool printed { get; set; }
        public DateTime timestamp { get; set; }
    }
}
