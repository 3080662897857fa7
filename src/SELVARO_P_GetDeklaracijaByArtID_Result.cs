/*
 * Result row of the label lookup by article: article name and description, both shelf addresses,
 * producer description, supplier, country and a nullable kodJID.
 */
using System;

namespace SolviTec
{
    public partial class SELVARO_P_GetDeklaracijaByArtID_Result
    {
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string adrpolice { get; set; }
        public string adrpolice2 { get; set; }
        public string ProizvOpis { get; set; }
        public string dobavljac { get; set; }
        public string drzava { get; set; }
        public short? kodJID { get; set; }
    }
}
