/*
 * Checks that the configured settings reach the database and that a wrong password makes
 * ModelFactory fail with a fixed message. It also checks that the explicit CheckDatabaseConnection
 * overload reports failures through its out parameter.
 */
using System;
using System.Data.SqlClient;
using SolviTec.DataFactories;
using SolviTec.Utils;
using Xunit;

namespace SolviTec.Tests
{
    /// <summary>
    /// The connection through the settings, and DataBaseMaint's checks.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void DatabaseConnectionIsCheckedAndDatabasesListed()
        {
            using (var maint = new DataBaseMaint())
            {
                Assert.True(maint.CheckDatabaseConnection());
                Assert.Contains("SELVARO", maint.GetDatabaseList(Preferences.dBaddr, Preferences.dBuser, Preferences.dBpass));
            }
        }

        [Fact]
        public void ModelDoesNotOpenWithAWrongPassword()
        {
            string pass = Preferences.dBpass;
            // Preferences is static, so the wrong password applies to every connection built until
            // the finally block restores it; without the restore, later tests in the process would
            // fail.
            Preferences.dBpass = "pogresna";
            try
            {
                var ex = Assert.Throws<Exception>(() => ModelFactory.getSELVAROModel());
                Assert.Equal("Nije moguće otvoriti vezu sa bazom podataka na serveru.", ex.Message);
            }
            finally
            {
                Preferences.dBpass = pass;
            }
        }

        [Fact]
        public void FailedConnectionIsHandedBackAndMissingValuesAreNotTried()
        {
            using (var maint = new DataBaseMaint())
            {
                Exception exs;
                // A rejected login hands back the SqlException instead of throwing it.
                Assert.False(maint.CheckDatabaseConnection(Preferences.dBaddr, Preferences.dBuser, "pogresna", Preferences.dBname, out exs));
                Assert.IsType<SqlException>(exs);
                // With a null server or password the check returns false without trying to
                // connect, so no exception is handed back.
                Assert.False(maint.CheckDatabaseConnection(null, Preferences.dBuser, Preferences.dBpass, Preferences.dBname, out exs));
                Assert.Null(exs);
                Assert.False(maint.CheckDatabaseConnection(Preferences.dBaddr, Preferences.dBuser, null, Preferences.dBname, out exs));
                Assert.Null(exs);
            }
        }
    }
}
