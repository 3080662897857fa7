/*
 * Two plain holders for data binding. The first combines a Popisi record with minimum and maximum
 * status and version values, a line count, and bindable lists of lines and station summaries. The
 * second summarizes one station with counts and two flags.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;

namespace SolviTec.Popis
{
    public class PopisiAgregat
    {
        public Popisi popis { get; set; }
        public byte? minZstatus { get; set; }
        public byte? maxZstatus { get; set; }
        public byte[] minZversion { get; set; }
        public byte[] maxZversion { get; set; }
        public int? brojLinijaPopisa { get; set; }
        public BindingList<LinijaPopisa> linije { get; set; }
        public BindingList<StaniceAgregat> stanice { get; set; }
    }

    public class StaniceAgregat
    {
        public short? stnID { get; set; }
        public string nazivStanice { get; set; }
        public bool dodeljena { get; set; }
        public bool nepoznateAdrese { get; set; }
        public int? dokumenata { get; set; }
        public int? linija { get; set; }
        public int? artikala { get; set; }
        /// <summary>
        /// Shows nazivStanice, or a fixed fallback label when it is null, so a station without a
        /// name still shows text in bound lists.
        /// </summary>
        public override string ToString() { return nazivStanice != null ? nazivStanice : "BEZ NAZIVA"; }
    }
}
