using System;
using SolviTec.Popis;

namespace SolviTec.Popis
{
    /// <summary>
    /// Payload of one polling round: which entity kinds changed, their changed IDs and the new line
    /// counts.
    /// </summary>
    public class PopisChangeArgs : EventArgs
    {
        public PopisChangePoller.CHANGED_ENTITY changeFlags { get; set; }
        public int[] popIDs { get; set; }
        public int[] stnIDs { get; set; }
        public int[] popaIDs { get; set; }
        public PopisChangePoller.PopStanID[] popstIDs { get; set; }
        /// <summary>
        /// Line counts are those read in this round; the poller compares them with its stored
        /// counts to catch deletions that leave no changed ID.
        /// </summary>
        public int? Plinecount { get; set; }
        public int? PSlinecount { get; set; }
        public int? PLlinecount { get; set; }
        public int? STlinecount { get; set; }
        /// <summary>
        /// Defaults to true so the poller advances its version thresholds unless a subscriber
        /// clears the flag to see the same changes again next round.
        /// </summary>
        private bool changesOk = true;
        /// <summary>
        /// Flag koji označava da li su promene konzumirane od strane konumera. Inicijalna vrednost je true. 
        /// </summary>
        public bool ChangesProcessed { get { return changesOk; } set { changesOk = value; } }
    }
}
