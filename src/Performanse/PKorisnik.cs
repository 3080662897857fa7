/*
 * Collects one user's figures: an id, a name, an optional number and seven SkupPodataka sets. Each
 * set carries its own zbirPoena, and totalPoints adds them up on every read, so the total reflects
 * whichever sets are assigned at that moment. A set can be left null and then counts as nothing.
 */
using System;

namespace SolviTec.Performanse
{
    public class PKorisnik
    {
        private int _uID;
        private string _imeKorisnika;
        private SkupPodataka _ulazStanica;
        private SkupPodataka _ulazTerminalSve;
        private SkupPodataka _ulazTerminalOk;
        private SkupPodataka _ulazTerminalManjak;
        private SkupPodataka _ulazTerminalVisak;
        private SkupPodataka _izlazStanica;
        private SkupPodataka _izlazTerminal;
        private SkupPodataka _popisTerminal;
        private decimal? _numdata;

        public int uID
        {
            get
            {
                return _uID;
            }
            set
            {
                _uID = value;
            }
        }

        public string imeKorisnika
        {
            get { return _imeKorisnika; }
            set { _imeKorisnika = value; }
        }

        public decimal? numdata
        {
            get { return _numdata; }
            set { _numdata = value; }
        }

        public PKorisnik() { }

        public SkupPodataka UlazStanica
        {
            get { return _ulazStanica; }
            set { _ulazStanica = value; }
        }

        public SkupPodataka UlazTerminalOk
        {
            get { return _ulazTerminalOk; }
            set { _ulazTerminalOk = value; }
        }

        public SkupPodataka UlazTerminalManjak
        {
            get { return _ulazTerminalManjak; }
            set { _ulazTerminalManjak = value; }
        }

        public SkupPodataka UlazTerminalVisak
        {
            get { return _ulazTerminalVisak; }
            set { _ulazTerminalVisak = value; }
        }

        public SkupPodataka IzlazStanica
        {
            get { return _izlazStanica; }
            set { _izlazStanica = value; }
        }

        public SkupPodataka IzlazTerminal
        {
            get { return _izlazTerminal; }
            set { _izlazTerminal = value; }
        }

        public SkupPodataka PopisTerminal
        {
            get { return _popisTerminal; }
            set { _popisTerminal = value; }
        }

        /// <summary>
        /// The total is not cached; each read calls calcTotalPoints again, so replacing a set
        /// changes the next result.
        /// </summary>
        public decimal totalPoints
        {
            get
            {
                return calcTotalPoints();
            }
        }

        /// <summary>
        /// Adds zbirPoena of the seven sets in a fixed order, and a null set adds 0 through ?. and
        /// ??. For example, UlazStanica at 10 and IzlazTerminal at 4 with the rest null give 14. If
        /// reading a set throws, the exception is swallowed and the sum built up to that point is
        /// returned.
        /// </summary>
        private decimal calcTotalPoints()
        {
            decimal result = 0M;
            try
            {
                result += UlazStanica?.zbirPoena ?? 0;
                result += UlazTerminalOk?.zbirPoena ?? 0;
                result += UlazTerminalManjak?.zbirPoena ?? 0;
                result += UlazTerminalVisak?.zbirPoena ?? 0;
                result += IzlazStanica?.zbirPoena ?? 0;
                result += IzlazTerminal?.zbirPoena ?? 0;
                result += PopisTerminal?.zbirPoena ?? 0;
            }
            catch (Exception) { }

            return result;
        }
    }
}
