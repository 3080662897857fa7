/*
 * Bundles a nullable decimal and four objects of other types into one settable container with no
 * logic of its own.
 */
using SolviTec.Attributes;
using SolviTec.SignallingDEVBaza;

namespace SolviTec.Prijem
{
    public class PrijemKomplet
    {
        public decimal? primljenoDelta { get; set; }

        public PrijemiSignalling prisig { get; set; }

        public PrijemiRazmena prijemRed { get; set; }

        public Artikli art { get; set; }

        public JediniceMere jed { get; set; }
    }
}
