/*
 * Stocktake entity with name, location, status stID (the values StatusiEnum.ESTATPOP names) and
 * start time. The constructor starts its task lines and station assignments as empty HashSets, so
 * a new stocktake can take children before it is saved.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class Popisi
    {
        public Popisi()
        {
            this.PopisiLinijeZadaci = new HashSet<PopisiLinijeZadaci>();
            this.PopisiStanice = new HashSet<PopisiStanice>();
        }

        public int popID { get; set; }
        public string naziv { get; set; }
        public string lokacija { get; set; }
        public short stID { get; set; }
        public DateTime tzapoceto { get; set; }

        public virtual ICollection<PopisiLinijeZadaci> PopisiLinijeZadaci { get; set; }
        public virtual ICollection<PopisiStanice> PopisiStanice { get; set; }
    }
}
