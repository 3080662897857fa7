/*
 * A plain property bag with no logic: integer IDs, a non-nullable quantity, optional timestamps, a
 * byte-array version and three strings, all publicly settable.
 */
using System;

namespace SolviTec.Prijem
{
    public class DirektnoOdvajanjeModel
    {
        public int doID { get; set; }
        
        public int kupacID { get; set; }
        
        public int artID { get; set; }

        public int? priDobID { get; set; }

        public decimal kolicina {get;set;}
        
        public DateTime? vreme { get; set; }

        public Byte[] version { get; set; }


        /// <summary>
        /// Nullable, unlike kolicina, so this pair can be left unset.
        /// </summary>
        public decimal? odvKolicina { get; set; }

        public DateTime? odvVreme { get; set; }
        
        public string imeKupca { get; set; }
        
        public string brojKupca { get; set; }
        
        public string artikal { get; set; }
    }
}
