/*
 * Access-log row of user uID, optionally tied to a station activation stnACTlogID, with a start
 * time and a nullable end time.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class DnevnikPristupaSistemu
    {
        public int stkLogID { get; set; }
        public short uID { get; set; }
        public int? stnACTlogID { get; set; }
        public DateTime tzapoceto { get; set; }
        public DateTime? tzavrseno { get; set; }
    }
}
