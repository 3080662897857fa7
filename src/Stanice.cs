/*
 * Workstation entity with numeric key stnID, nullable GUID IDSTN, computer and display names, the
 * aktivna flag, nullable type sttpID and a version byte array.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class Stanice
    {
        public short stnID { get; set; }
        public Guid? IDSTN { get; set; }
        public string computerName { get; set; }
        public string nazivStanice { get; set; }
        public bool aktivna { get; set; }
        public byte? sttpID { get; set; }
        public byte[] version { get; set; }
    }
}
