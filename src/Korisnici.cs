/*
 * User entity with login, password hash phash, display name ime and privilege key privID. The
 * constructor sets the three navigation collections (access log, order locks, receipt locks) to
 * empty HashSets, so a newly built user can take children without null checks.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class Korisnici
    {
        public Korisnici()
        {
            this.DnevnikPristupaSistemu = new HashSet<DnevnikPristupaSistemu>();
            this.PorudzbineLocks = new HashSet<PorudzbineLocks>();
            this.PrijemiLocks = new HashSet<PrijemiLocks>();
        }

        public short uID { get; set; }
        public string login { get; set; }
        public string phash { get; set; }
        public string ime { get; set; }
        public byte privID { get; set; }

        public virtual ICollection<DnevnikPristupaSistemu> DnevnikPristupaSistemu { get; set; }
        public virtual ICollection<PorudzbineLocks> PorudzbineLocks { get; set; }
        public virtual ICollection<PrijemiLocks> PrijemiLocks { get; set; }
    }
}
