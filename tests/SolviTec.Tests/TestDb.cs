using System;
using Microsoft.Win32;
using SolviTec.AAA;
using SolviTec.DataFactories;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolviTec.Tests
{
    /// <summary>
    /// Rows the tests make for themselves in the stand-in's database, and the session state they
    /// start from.
    /// </summary>
    internal static class TestDb
    {
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static Stanice NewStation(bool aktivna = true)
        {
            using (var m = ModelFactory.getSELVAROModel())
            {
                var s = m.Stanice.Add(new Stanice { IDSTN = Guid.NewGuid(), computerName = "PC", nazivStanice = Unique("S"), aktivna = aktivna, sttpID = 1 });
                m.SaveChanges();
                return s;
            }
        }

        public static Korisnici NewUser(string password, byte privID = 2)
        {
            using (var m = ModelFactory.getSELVAROModel())
            {
                var k = m.Korisnici.Add(new Korisnici { login = Unique("u"), phash = CryptoUtils.Hash(password), ime = "Petar Petrović", privID = privID });
                m.SaveChanges();
                return k;
            }
        }

        public static void Add(object row)
        {
            using (var m = ModelFactory.getSELVAROModel())
            {
                m.Set(row.GetType()).Add(row);
                m.SaveChanges();
            }
        }

        /// <summary>
        /// A fresh workstation GUID in the registry (a Windows machine always has HKLM\SOFTWARE)
        /// and no session.
        /// </summary>
        public static void ResetSession()
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE").Close();
            Preferences.generateAndSaveNewGUID();
            Authorization.credentials = null;
            AppCredentials.stkLogId = null;
            AppCredentials.stnACTlogID = null;
            AppCredentials.stationID = null;
        }

        /// <summary>
        /// Registers and authorizes this machine as a new workstation.
        /// </summary>
        public static void StationSession()
        {
            ResetSession();
            Assert.True(Authorization.TryRegisterStation(Unique("S"), 1));
            Assert.True(Authorization.TryAuthorizeStation(1));
        }
    }
}
