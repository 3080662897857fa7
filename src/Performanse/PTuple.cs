/*
 * Holds one measured item: a target zadato, an achieved amount ispunjeno, a duration vreme and two
 * coefficients, and derives points and ratios from them. The derived properties are read-only and
 * recomputed on every read. Each one is guarded so that a missing input or a zero or negative
 * divisor yields 0 rather than an error. Any exception during the calculation, such as a decimal
 * overflow, is caught and also yields 0.
 */
namespace SolviTec.Performanse
{
    using System;

    public class PTuple
    {
        private decimal? _zadato;
        private decimal? _ispunjeno;
        private decimal? _ispunjenoP;
        private long? _vreme;
        private decimal? _koefI;
        private decimal? _koefIP;
        private string _naziv;
        private string _opis;
        private decimal? _ispPoSatu;



        public decimal? zadato
        {
            get
            {
                return _zadato;
            }
            set
            {
                _zadato = value;
            }
        }
        public decimal? ispunjeno
        {
            get
            {
                return _ispunjeno;
            }
            set
            {
                _ispunjeno = value;
            }
        }
        /// <summary>
        /// This value is never null despite its nullable type, because calcIspunjeno_P returns 0 in
        /// every fallback case.
        /// </summary>
        public decimal? ispunjeno_p
        {
            get
            {
                return calcIspunjeno_P();
            }
        }

        public long? vreme
        {
            get { return _vreme; }
            set { _vreme = value; }
        }

        /// <summary>
        /// Treats vreme as seconds, so 5400 gives 1.5, and a null vreme gives null.
        /// </summary>
        public decimal? vremeH
        {
            get
            {
                return _vreme / 3600M;
            }
        }

        public decimal? isp_po_satu
        {
            get { return calcIspunjenoPoSatu(); }
        }

        public decimal? koef_i
        {
            get
            {
                return _koefI;
            }
            set
            {
                _koefI = value;
            }
        }

        public decimal? koef_i_p
        {
            get
            {
                return _koefIP;
            }
            set
            {
                _koefIP = value;
            }
        }

        public decimal poen
        {
            get
            {
                return calcPoen();
            }
        }
        public decimal poen_p
        {
            get
            {
                return calcPoen_P();
            }
        }

        public string Naziv
        {
            get { return _naziv; }
            set { _naziv = value; }
        }

        public string Opis
        {
            get { return _opis; }
            set { _opis = value; }
        }

        /// <summary>
        /// Multiplies the achieved amount by koef_i, so 12 × 2.5 = 30. It gives 0 if either value
        /// is null.
        /// </summary>
        private decimal calcPoen()
        {
            decimal result = 0M;
            try
            {
                if (ispunjeno != null)
                {
                    if (koef_i != null)
                    {
                        result = ispunjeno.Value * koef_i.Value;
                    }
                }
            }
            catch (Exception) { }

            return result;
        }
        /// <summary>
        /// Multiplies the fulfilment ratio by koef_i_p: ispunjeno 8, zadato 10 and koef_i_p 5 give
        /// 8 / 10 × 5 = 4. A null or non-positive zadato, or a null ispunjeno or koef_i_p, gives 0.
        /// </summary>
        private decimal calcPoen_P()
        {
            decimal result = 0M;
            try
            {
                if (ispunjeno != null)
                {
                    if (zadato != null || zadato == 0)
                    {
                        if (koef_i_p != null)
                        {
                            result = zadato > 0 ? ispunjeno.Value / zadato.Value * koef_i_p.Value : 0M;
                        }
                    }
                }
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Returns the plain fulfilment ratio, so 8 / 10 = 0.8. The zero cases are the same as in
        /// calcPoen_P.
        /// </summary>
        private decimal calcIspunjeno_P()
        {
            decimal result = 0M;
            try
            {
                if (ispunjeno != null)
                {
                    if (zadato != null || zadato == 0)
                    {
                        result = zadato > 0 ? ispunjeno.Value / zadato.Value : 0M;
                    }
                }
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Divides by whole hours rounded up, so vreme 5400 (1.5 h) counts as 2 h, and ispunjeno 30
        /// then gives 15. A null or non-positive vreme, or a null ispunjeno, gives 0.
        /// </summary>
        private decimal calcIspunjenoPoSatu()
        {
            decimal result = 0M;

            try
            {
                if (vreme != null)
                {
                    if (ispunjeno != null)
                    {
                        result = vreme.Value > 0 ? ispunjeno.Value / Math.Ceiling(vreme.Value / 3600M) : 0M;
                    }
                }
            }
            catch (Exception) { }

            return result;
        }
    }
}
