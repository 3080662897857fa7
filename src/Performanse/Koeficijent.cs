/*
 * Holds one coefficient, a short index and a decimal value that is clamped on every assignment,
 * with a text form built from the index.
 */
using System;
using System.Collections.Generic;

namespace SolviTec.Performanse
{
    [Serializable]
    public class Koeficijent
    {
        private decimal _value;
        private static HashSet<short> pIndices = new HashSet<short> { 1, 2, 3, 4, 11, 12, 13, 14 };
        public short index { get; set; }
        public decimal value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = CheckAndCorrect(index, value);
            }
        }

        public override string ToString()
        {
            // An index of zero or below shows as a dash, and index 12 shows as K12.
            if (index <= 0)
            {
                return "-";
            }

            return "K" + index.ToString();
        }

        /// <summary>
        /// Limits val to the range -1,000,000 to 1,000,000 inclusive, so 2,500,000 is stored as
        /// 1,000,000.
        /// </summary>
        private decimal CheckAndCorrect(short index, decimal val)
        {
            if (val < -1000000M)
            {
                val = -1000000M;
            }
            else if (val > 1000000M)
            {
                val = 1000000M;
            }
            return val;
        }

    }
}
