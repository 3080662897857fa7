/*
 * Runs a console walk-through of the library against the configured database. It checks the
 * connection and authorizes this machine as a workstation, registering it first when authorization
 * fails. It then makes sure the sample user exists, logs that user in, opens and closes a
 * stocktake module session, and prints all stations and users. Finally it logs out and
 * deauthorizes the station. Each checked call goes through Step, so a step runs only when every
 * earlier checked one succeeded. Sessions are closed in the reverse order they were opened:
 * module, then user, then station.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using SolviTec;
using SolviTec.AAA;
using SolviTec.StaniceData;
using SolviTec.Utils;

namespace Example
{
    /// <summary>
    /// A short tour of the library: a workstation session, a user and module session, and the
    /// lists of workstations and users, against the database its App.config names.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Sample credentials: the user is created with this login and the hash of this password
        /// when it is missing, and the same pair is then used to log in.
        /// </summary>
        private const string Login = "primer";
        private const string Lozinka = "primer123";

        private static int Main()
        {
            // Windows always has HKLM\SOFTWARE, where the workstation's GUID is kept.
            Registry.LocalMachine.CreateSubKey("SOFTWARE").Close();
            using (var maint = new DataBaseMaint())
            {
                Step("Veza sa bazom", maint.CheckDatabaseConnection());
            }

            byte racunar = (byte)TIPOVISTANICA.RACUNAR;
            // Registration runs only when this machine cannot yet be authorized, so later runs
            // reuse the existing registration; after registering, authorization is tried again and
            // must succeed.
            if (!Authorization.TryAuthorizeStation(racunar))
            {
                Step("Registracija stanice", Authorization.TryRegisterStation("Primer " + Environment.MachineName, racunar));
                Step("Autorizacija stanice", Authorization.TryAuthorizeStation(racunar));
            }
            Console.WriteLine("Stanica {0}: {1}", AppCredentials.stationID, AppCredentials.stationName);

            using (var korisnici = new KorisniciData())
            {
                korisnici.LoadKorisnici();
                // Looking in the loaded list first keeps repeated runs from adding the same login
                // again.
                if (!korisnici.Lista.Any(i => i.login == Login))
                {
                    korisnici.DodajKorisnika(new Korisnici { login = Login, phash = CryptoUtils.Hash(Lozinka), ime = "Korisnik primera", privID = 3 });
                    korisnici.SaveData();
                    Console.WriteLine("Dodat korisnik " + Login);
                }
            }

            Step("Prijava korisnika", Authorization.TryLogin(Login, Lozinka, 1));
            Step("Provera kredencijala", Authorization.CheckCredentials(Login, Lozinka, 1));
            Step("Otvaranje modula popisa", Authorization.TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA.popis));
            Step("Zatvaranje modula", Authorization.TryDeAuthModule());

            var stanice = new StaniceData();
            stanice.LoadStanice();
            Console.WriteLine("Stanice:");
            foreach (var s in stanice.lista)
            {
                Console.WriteLine("  {0,4} {1,-30} {2,-16} {3}", s.stnID, s.nazivStanice, s.TipStanice.Description(), s.aktivna ? "aktivna" : "neaktivna");
            }
            using (var korisnici = new KorisniciData())
            {
                korisnici.LoadKorisnici();
                Console.WriteLine("Korisnici:");
                foreach (var k in korisnici.Lista)
                {
                    Console.WriteLine("  {0,4} {1,-20} {2}", k.uID, k.login, k.ime);
                }
            }

            Step("Odjava korisnika", Authorization.TryLogout());
            Step("Odjava stanice", Authorization.TryDeauthorizeStation());
            return 0;
        }

        /// <summary>
        /// Prints the outcome and ends the process with exit code 1 on failure, so the return 0 in
        /// Main is reached only when every step passed.
        /// </summary>
        private static void Step(string naziv, bool uspeh)
        {
            Console.WriteLine("{0}: {1}", naziv, uspeh ? "uspelo" : "nije uspelo");
            if (!uspeh)
            {
                Environment.Exit(1);
            }
        }
    }
}
