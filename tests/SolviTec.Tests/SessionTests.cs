/*
 * The tests drive the static state in Authorization, AppCredentials and Preferences against the
 * database. They start with TestDb.ResetSession or TestDb.StationSession, because that state lives
 * on between tests. Sessions build in order: station registration, station authorization, user
 * login, then a module session. Each test checks that a step is refused when the one before it is
 * missing or has ended. Some failures return false, while others throw, and the tests pin which
 * exception type each one uses.
 */
using System;
using System.Linq;
using SolviTec.AAA;
using SolviTec.DataFactories;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// Workstation, user and module sessions through Authorization.
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void WorkstationRegistersAuthorizesAndDeauthorizes()
        {
            TestDb.ResetSession();
            // The GUID is read before registering, to show that registration keeps an existing
            // GUID instead of replacing it.
            string guid = Preferences.stationGUID;
            Assert.True(Authorization.TryRegisterStation("Prijem 1", 1));
            Assert.Equal(guid, Preferences.stationGUID);
            // For a station registered with 1, authorizing with 2 returns false and authorizing
            // with 1 succeeds.
            Assert.False(Authorization.TryAuthorizeStation(2));

            Assert.True(Authorization.TryAuthorizeStation(1));
            Assert.Equal("Prijem 1", AppCredentials.stationName);
            // A successful authorization fills the station name and opens an activation log entry.
            Assert.NotNull(AppCredentials.stnACTlogID);
            short stnID = AppCredentials.stationID.Value;

            Assert.True(Authorization.TryDeauthorizeStation());
            Assert.Null(AppCredentials.stationID);
            Assert.Null(AppCredentials.stnACTlogID);
            // A second deauthorization throws a plain Exception rather than returning false.
            Assert.Throws<Exception>(() => Authorization.TryDeauthorizeStation());
            using (var m = ModelFactory.getSELVAROModel())
            {
                // Single also checks that the station has exactly one activation row, and that row
                // must now have its end time set.
                Assert.NotNull(m.DnevnikAktivacijeStanica.Single(i => i.stnID == stnID).tzavrseno);
            }
        }

        [Fact]
        public void RegistrationMakesTheMissingGuidAndAuthorizationStoresTheComputerName()
        {
            TestDb.ResetSession();
            // Deleting the stored GUID under HKLM needs write access to the registry. It makes
            // stationGUID read null, so registration must create a new GUID.
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\djfg", true).DeleteValue("SELVAROStationGUID");
            Assert.Null(Preferences.stationGUID);
            Assert.True(Authorization.TryRegisterStation("Prijem 2", 1));
            Guid guid = new Guid(Preferences.stationGUID);
            using (var m = ModelFactory.getSELVAROModel())
            {
                // A stale computer name is written straight into the row before authorizing.
                m.Stanice.Single(i => i.IDSTN == guid).computerName = "STARI-PC";
                m.SaveChanges();
            }

            Assert.True(Authorization.TryAuthorizeStation(1));
            // AppCredentials keeps the name read from the row ("STARI-PC"), while the row itself
            // is rewritten with this machine's name.
            Assert.Equal("STARI-PC", AppCredentials.stationCompName);
            using (var m = ModelFactory.getSELVAROModel())
            {
                Assert.Equal(Environment.MachineName, m.Stanice.Single(i => i.IDSTN == guid).computerName);
            }
        }

        [Fact]
        public void UserLogsInIsCheckedAndLogsOut()
        {
            TestDb.StationSession();
            var user = TestDb.NewUser("lozinka123");

            Assert.True(Authorization.TryLogin(user.login, "lozinka123", 1));
            Assert.Equal(user.uID, Authorization.credentials.uID);
            Assert.Equal("Petar Petrović", Authorization.credentials.username);
            // CheckCredentials verifies the login and password without changing the session.
            Assert.True(Authorization.CheckCredentials(user.login, "lozinka123", 1));

            Assert.True(Authorization.TryLogout());
            Assert.Null(Authorization.credentials);
            Assert.Null(AppCredentials.stkLogId);
            // Unlike station deauthorization, a second logout returns false instead of throwing.
            Assert.False(Authorization.TryLogout());
        }

        [Fact]
        public void WrongPasswordOrTooLowPrivilegeLogsNobodyIn()
        {
            TestDb.StationSession();
            var user = TestDb.NewUser("lozinka123", 2);

            Assert.False(Authorization.TryLogin(user.login, "lozinka124", 1));
            Assert.False(Authorization.TryLogin(user.login, "lozinka123", 3));
            Assert.Null(Authorization.credentials);
            Assert.False(Authorization.CheckCredentials(user.login, "lozinka124", 1));
        }

        [Fact]
        public void LoginNeedsAWorkstationSession()
        {
            TestDb.ResetSession();
            var user = TestDb.NewUser("lozinka123");
            // Without a workstation session, login is refused, yet CheckCredentials still
            // succeeds, because it does not depend on the station.
            Assert.False(Authorization.TryLogin(user.login, "lozinka123", 1));
            Assert.True(Authorization.CheckCredentials(user.login, "lozinka123", 1));
        }

        [Fact]
        public void ModuleSessionOpensAndClosesForTheLoggedInUser()
        {
            TestDb.StationSession();
            var user = TestDb.NewUser("lozinka123");
            Assert.True(Authorization.TryLogin(user.login, "lozinka123", 1));

            Assert.True(Authorization.TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA.popis));
            Assert.NotNull(Authorization.credentials.stmodLogID);
            // For popis, the module session records a log ID and a module ID of 5.
            Assert.Equal((short?)5, Authorization.credentials.logApModID);

            Assert.True(Authorization.TryDeAuthModule());
            Assert.Null(Authorization.credentials.stmodLogID);
            // Closing an already closed module session throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Authorization.TryDeAuthModule());
        }

        [Fact]
        public void ModuleSessionNeedsALoggedInUser()
        {
            TestDb.ResetSession();
            // With no logged-in user, opening a module throws a plain Exception whose message
            // contains the given text, and closing one throws too.
            var ex = Assert.Throws<Exception>(() => Authorization.TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA.prijem));
            Assert.Contains("Autorizacija modula nije uspela", ex.Message);
            Assert.Throws<Exception>(() => Authorization.TryDeAuthModule());
        }

        [Fact]
        public void ModuleSessionIsRefusedAfterTheUserSessionEnded()
        {
            TestDb.StationSession();
            var user = TestDb.NewUser("lozinka123");
            Assert.True(Authorization.TryLogin(user.login, "lozinka123", 1));
            var creds = Authorization.credentials;
            int? stkLogID = AppCredentials.stkLogId;
            Assert.True(Authorization.TryLogout());

            // The in-memory credentials and stkLogId are restored after logout, yet the module is
            // still refused, so the refusal does not come from in-memory state alone.
            Authorization.credentials = creds;
            AppCredentials.stkLogId = stkLogID;
            Assert.Throws<InvalidOperationException>(() => Authorization.TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA.popis));
        }
    }
}
