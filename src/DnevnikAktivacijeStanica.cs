/*
 * Activation-log row of workstation stnID, with start time tzapoceto and a nullable end time
 * tzavrseno.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class DnevnikAktivacijeStanica
    {
        public int stnACTlogID { get; set; }
        public short stnID { get; set; }
        public DateTime tzapoceto { get; set; }
        public DateTime? tzavrseno { get; set; }
    }
}
