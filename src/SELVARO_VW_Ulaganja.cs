/*
 * Flat data holder with no behavior, carrying ids, decimal quantities, optional timestamps and
 * text fields for one row. Several of these members are nullable and may be absent.
 */
using System;

namespace SolviTec
{
    public class SELVARO_VW_Ulaganja
    {
        public int praID { get; set; }
        public int brReda { get; set; }
        public decimal potrebno { get; set; }
        public decimal primljeno { get; set; }
        public decimal odstampano { get; set; }
        public DateTime? tlastchange { get; set; }
        public int prID { get; set; }
        public string brojPrijema { get; set; }
        /// <summary>
        /// stID is always present, while zstID is nullable, so only zstID can be missing.
        /// </summary>
        public byte stID { get; set; }
        public byte? zstID { get; set; }
        public string brojDobavljaca { get; set; }
        public DateTime? datumknj { get; set; }
        public string grupaknj { get; set; }
        public string imeDobavljaca { get; set; }
        public int priDobID { get; set; }
        public string brojIsporukeDob { get; set; }
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public decimal? faktorp { get; set; }
        public decimal? kolPoJd { get; set; }
        public short? jmID { get; set; }
        public string sifraJM { get; set; }
        /// <summary>
        /// Every pzl_ field is nullable or a string, so a row may carry none of them.
        /// </summary>
        public int? pzl_przaID { get; set; }
        public decimal? pzl_kolicina { get; set; }
        public string pzl_adresa { get; set; }
    }
}
