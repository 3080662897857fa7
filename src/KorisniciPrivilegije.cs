/*
 * Privilege row, with key privID and its display name naziv.
 */
using System;
using System.Collections.Generic;

namespace SolviTec
{
    public partial class KorisniciPrivilegije
    {
        public byte privID { get; set; }
        public string naziv { get; set; }
    }
}
