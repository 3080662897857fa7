/*
 * Flags enum of the kinds of task data that changed; each value is a single bit, so kinds combine
 * with OR, and none is zero.
 */
using System;

namespace SolviTec.Zadaci
{
    public class ZadaciChangePoller
    {
        [Flags]
        public enum CHANGED_ENTITY : byte { none = 0x0, porudzbine = 0x01, istorija = 0x02, zaduzenja = 0x04, ostaci = 0x08 }
    }
}
