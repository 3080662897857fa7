/*
 * Data holder for one signalled record: signal time, optional processing time, a result flag and a
 * message.
 */
using System;

namespace SolviTec
{
    public class MaticniPodaciSignalling
    {
        public Int32 artSIG { get; set; }
        public String no { get; set; }
        public DateTime tsignalled { get; set; }
        public DateTime? tprocessed { get; set; }
        public Boolean processedOK { get; set; }
        public String procmsg { get; set; }
    }
}
