using System;

namespace SolviTec.Zadaci
{
    /// <summary>
    /// Event data for a change notice: which entity kinds changed, the affected IDs per kind and
    /// the row counts.
    /// </summary>
    public class ZadaciChangeArgs : EventArgs
    {
        /// <summary>
        /// Flags from ZadaciChangePoller.CHANGED_ENTITY that tell which of the ID arrays and counts
        /// below apply.
        /// </summary>
        public ZadaciChangePoller.CHANGED_ENTITY changeFlags { set; get; }
        /// <summary>
        /// IDevi promenjenih porudžbina.
        /// </summary>
        public int[] pIDs { set; get; }
        /// <summary>
        /// IDevi promenjenih zapisa istorije.
        /// </summary>
        public int[] hpIDs { set; get; }
        /// <summary>
        /// IDevi promenjenih zaduživanja.
        /// </summary>
        public int[] paIDs { set; get; }
        /// <summary>
        /// IDevi promenjenih ostataka zaduživanja.
        /// </summary>
        public int[] zpaIDs { set; get; }
        /// <summary>
        /// Broj redova porudžbina.
        /// </summary>
        public int? Plinecount { set; get; }
        /// <summary>
        /// Broj redova istorije porudžbina.
        /// </summary>
        public int? PHlinecount { set; get; }
        /// <summary>
        /// Broj redova zaduženih porudžbina.
        /// </summary>
        public int? PZlinecount { set; get; }
        public int? PLlinecount { set; get; }
        /// <summary>
        /// Da li su sve promene obrađene; podrazumevano true.
        /// </summary>
        public bool ChangesProcessed
        {
            // Starts true, so a notice counts as processed unless a handler sets it to false.
            get { return changesOk; }
            set { changesOk = value; }
        }

        private bool changesOk = true;
    }
}
