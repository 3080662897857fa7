/*
 * Plain data holder for one line: IDs, article code and description, three address strings, a
 * nullable quantity with a unit code, a nullable time, a byte status with a separate text form,
 * and a nullable station ID and name. It has no behavior.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;

namespace SolviTec.Popis
{
    public class LinijaPopisa
    {
        public int popaID { get; set; }
        public int popID { get; set; }
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string adresa { get; set; }
        public string stdAdresa { get; set; }
        public string stdAdresa2 { get; set; }
        public decimal? kolicina { get; set; }
        public string sifraJM { get; set; }
        public DateTime? vreme { get; set; }
        public byte adrStatus { get; set; }
        public string adrStatusString { get; set; }
        public short? stnID { get; set; }
        public string stanica { get; set; }
    }
}
