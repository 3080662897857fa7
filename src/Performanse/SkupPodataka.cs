/*
 * Holds one set of performance figures: activity and terminal type, two text fields and five
 * PTuple measures. Its zbirPoena is computed on each read by summing the poen of four of those
 * measures.
 */
using System;

using System.Data.Entity;

using BasicUtils;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace SolviTec.Performanse
{
    /// <summary>
    /// The numeric values are fixed explicitly, and 0 (nedefinisan) is what a new SkupPodataka
    /// holds until the property is set.
    /// </summary>
    public enum PTipoviAktivnosti { nedefinisan = 0, ulaz = 1, izlaz = 2, popis = 3 }
    public enum PTipoviTerminala : int { nedefinisan = 0, stanica = 1, mobilni = 2 }

    public class SkupPodataka
    {
        private PTipoviAktivnosti _tipAktivnosti;
        public PTipoviAktivnosti TipAktivnosti { get { return _tipAktivnosti; } set { _tipAktivnosti = value; } }
        private PTipoviTerminala _tipTerminala;
        public PTipoviTerminala TipTerminala { get { return _tipTerminala; } set { _tipTerminala = value; } }
        private string _naziv;
        public string Naziv { get { return _naziv; } set { _naziv = value; } }
        private string _opis;
        public string Opis { get { return _opis; } set { _opis = value; } }
        private PTuple _kolicina;
        public PTuple Kolicina { get { return _kolicina; } set { _kolicina = value; } }

        private PTuple _brojPikova;
        public PTuple BrojPikova { get { return _brojPikova; } set { _brojPikova = value; } }

        private PTuple _brojDokumenata;
        public PTuple BrojDokumenata { get { return _brojDokumenata; } set { _brojDokumenata = value; } }

        private PTuple _brojLinija;
        public PTuple BrojLinija { get { return _brojLinija; } set { _brojLinija = value; } }

        private PTuple _masa;
        public PTuple Masa { get { return _masa; } set { _masa = value; } }

        /// <summary>
        /// Nothing is stored here, so calcZbirPoena runs again on every get.
        /// </summary>
        public decimal? zbirPoena { get { return calcZbirPoena(); } }

        /// <summary>
        /// Adds the poen of BrojPikova, Masa, BrojDokumenata and BrojLinija, and counts a null
        /// measure as 0. Kolicina is not part of the sum. Example: 3, null, 2 and 1.5 give 6.5. The
        /// result starts at 0, so it is never null.
        /// </summary>
        private decimal? calcZbirPoena()
        {
            decimal? dr = 0;
            decimal tmp = 0;
            try
            {
                tmp = BrojPikova != null ? BrojPikova.poen : 0;
                dr += tmp;
                tmp = Masa != null ? Masa.poen : 0;
                dr += tmp;
                tmp = BrojDokumenata != null ? BrojDokumenata.poen : 0;
                dr += tmp;
                tmp = BrojLinija != null ? BrojLinija.poen : 0;
                dr += tmp;
            }
            catch(Exception)
            {
                ;
            }
            return dr;
        }
    }

}
